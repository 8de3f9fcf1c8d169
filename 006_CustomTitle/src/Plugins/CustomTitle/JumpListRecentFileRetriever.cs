using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Finkit.ManicTime.Shared.Logging;
using JumpList.Automatic;
#nullable enable
namespace Plugins.CustomTitle
{
	// Finds a document's full path among the recent files of the user's jump lists.
	public class JumpListRecentFileRetriever
	{
		private readonly string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Recent", "AutomaticDestinations");

		private readonly Dictionary<string, AutomaticDestinationWithTimestamp> files = new Dictionary<string, AutomaticDestinationWithTimestamp>(StringComparer.OrdinalIgnoreCase);

		private bool incrementRetryCounter;

		public bool Supported => Directory.Exists(folder);

		// When set, a document no jump list holds is still reported found, so that the caller counts it as a retry.
		public void SetIncrementRetryCounter(bool incrementRetryCounter)
		{
			this.incrementRetryCounter = incrementRetryCounter;
		}

		public (string? path, bool found) FindPath(string documentName, int processId)
		{
			string? path = Directory.GetFiles(folder, "*.automaticDestinations-ms").Select(Read)
				.SelectMany(d => d?.DestListEntries ?? new List<DestListEntry>())
				.Where(e => string.Equals(Path.GetFileName(e.Path.Replace('\\', '/')), documentName, StringComparison.OrdinalIgnoreCase))
				.OrderByDescending(e => e.LastModified)
				.Select(e => e.Path)
				.FirstOrDefault();
			return (path, path != null || incrementRetryCounter);
		}

		// A jump-list file is parsed again only when it has changed since it was last read.
		private AutomaticDestination? Read(string file)
		{
			DateTime timestamp = File.GetLastWriteTimeUtc(file);
			if (!files.TryGetValue(file, out AutomaticDestinationWithTimestamp? entry) || entry.Timestamp != timestamp)
			{
				AutomaticDestination? automaticDestination = null;
				try
				{
					automaticDestination = new AutomaticDestination(File.ReadAllBytes(file), file);
				}
				catch (Exception exception)
				{
					Logger.Error(exception);
				}
				files[file] = entry = new AutomaticDestinationWithTimestamp(automaticDestination, timestamp);
			}
			return entry.AutomaticDestination;
		}
	}
}
