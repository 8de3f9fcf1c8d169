/*
 * Raises Changed when one file is changed, created, deleted or renamed, or when its folder is
 * renamed and the file exists at the new location. Start rebuilds two watchers rooted one level
 * above that folder, and Stop tears them down. Both share one lock with the handler's liveness
 * check.
 */
using System;
using System.IO;
using System.Threading;
using Finkit.ManicTime.Shared.Logging;
#nullable enable
namespace Plugins.CustomTitle
{
	public class CustomTitleFileWatcher
	{
		private readonly object _lock;

		public event EventHandler Changed;

		private FileSystemWatcher? _watcher;

		private FileSystemWatcher? _folderWatcher;

		private readonly string _path;

		private readonly string? _folder;

		private readonly string? _parentFolder;

		private readonly string _fileName;

		/// <summary>
		/// For path C:\a\b\t.txt this gives folder C:\a\b, parent C:\a and file name t.txt;
		/// watching from C:\a lets renames of C:\a\b itself be seen.
		/// </summary>
		public CustomTitleFileWatcher(string path)
		{
			_lock = new object();
			// With an empty handler attached, OnChanged never needs a null check.
			Changed = delegate
			{
			};
			_path = path;
			_folder = Path.GetDirectoryName(path);
			_parentFolder = Path.GetDirectoryName(_folder);
			_fileName = Path.GetFileName(path);
		}

		public void Start()
		{
			lock (_lock)
			{
				try
				{
					// Monitor locks are reentrant, so this nested Stop can discard earlier
					// watchers.
					Stop();
					_watcher = new FileSystemWatcher(_parentFolder!, _fileName);
					_watcher.Changed += OnFileChanged;
					_watcher.Created += OnFileChanged;
					_watcher.Deleted += OnFileChanged;
					_watcher.Renamed += OnFileChanged;
					_watcher.IncludeSubdirectories = true;
					_watcher.EnableRaisingEvents = true;
					_folderWatcher = new FileSystemWatcher(_parentFolder!);
					_folderWatcher.Renamed += OnFileChanged;
					_folderWatcher.IncludeSubdirectories = true;
					_folderWatcher.EnableRaisingEvents = true;
				}
				catch (System.Exception exception)
				{
					Logger.Error(exception);
				}
			}
		}

		public void Stop()
		{
			lock (_lock)
			{
				if (_watcher != null)
				{
					_watcher.EnableRaisingEvents = false;
					_watcher.Changed -= OnFileChanged;
					_watcher.Created -= OnFileChanged;
					_watcher.Deleted -= OnFileChanged;
					_watcher.Renamed -= OnFileChanged;
					_watcher.Dispose();
					_watcher = null;
				}
				if (_folderWatcher != null)
				{
					_folderWatcher.EnableRaisingEvents = false;
					_folderWatcher.Renamed -= OnFileChanged;
					_folderWatcher.Dispose();
					_folderWatcher = null;
				}
			}
		}

		private void OnFileChanged(object sender, FileSystemEventArgs e)
		{
			lock (_lock)
			{
				// Events still queued when Stop ran are dropped here.
				if (_watcher == null)
				{
					return;
				}
			}
			if (string.Compare(e.FullPath, _path, StringComparison.OrdinalIgnoreCase) == 0)
			{
				OnChanged();
			}
		}

		/// <summary>
		/// Renamed events arrive here. They match when the watched folder is renamed away or into
		/// place with the file present, or when the file is renamed away.
		/// </summary>
		private void OnFileChanged(object sender, RenamedEventArgs e)
		{
			if ((string.Compare(e.OldFullPath, _folder, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, _fileName))) || (string.Compare(e.FullPath, _folder, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, _fileName))) || string.Compare(e.OldFullPath, _path, StringComparison.OrdinalIgnoreCase) == 0)
			{
				OnChanged();
			}
		}

		private void OnChanged()
		{
			// Reading the field once gives a stable delegate to invoke.
			Volatile.Read(ref Changed)(this, EventArgs.Empty);
		}
	}
}
