/*
 * Turns an application's main window title into a document name and path, using tab-separated
 * rules read from a common and a local rules file. Rules are loaded lazily on first use and
 * merged, and they are dropped when a watcher on the common file reports a change, so the next
 * call reloads them. GetDocument, Dispose and the watcher callback all take the same lock, so rule
 * loading, cache reads and watcher restarts never overlap. Results are kept per application in a
 * RecentFileCache.
 */
namespace Plugins.CustomTitle
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

	[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.None, CallOrder = 11)]
	public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
	{
		private readonly string commonRulesDir;
		private readonly string localRulesDir;
		private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
		private readonly RecentFileCache cache;
		private readonly object threadLock = new object();

		private CustomTitleFileWatcher commonRulesWatcher;

		private string commonRulesFilePath;
		private string localRulesFilePath;
		/// <summary>
		/// Merged rule set, or null when it must be rebuilt from both files on the next access
		/// through Rules.
		/// </summary>
		private RuleEntry[] rules = null;

		public CustomTitleRetreiver(string commonRulesDir, string localRulesDir, JumpListRecentFileRetriever jumpListRecentFileRetriever)
		{
			this.commonRulesDir = commonRulesDir;
			this.localRulesDir = localRulesDir;
			this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;
			this.cache = new RecentFileCache();
		}

		/// <summary>
		/// The first access also starts the watcher on the common file, and later accesses return
		/// the stored path.
		/// </summary>
		private string CommonRulesFilePath
		{
			get
			{
				if (this.commonRulesFilePath == null)
				{
					this.commonRulesFilePath = this.GetCommonRulesFilePath();
					this.StartCommonRulesWatcher();
				}
				return this.commonRulesFilePath;
			}
		}

		private string LocalRulesFilePath
		{
			get { return this.localRulesFilePath ?? (this.localRulesFilePath = this.GetLocalRulesFilePath()); }
		}

		private RuleEntry[] Rules
		{
			// RuleEntry does not override equality, so Union keeps every parsed line. Common rules
			// come first and are therefore tried before local ones.
			get { return this.rules ?? (this.rules = GetRules(this.CommonRulesFilePath).Union(GetRules(this.LocalRulesFilePath)).ToArray()); }
		}

		public string GetCommonRulesFilePath()
		{
			return Path.Combine(this.commonRulesDir, "CustomTitle.txt");
		}

		public string GetLocalRulesFilePath()
		{
			return Path.Combine(this.localRulesDir, "CustomTitle.txt");
		}

		public DocumentInfo GetDocument(ApplicationInfo application)
		{
			lock (this.threadLock)
			{
				if (this.CommonRulesFilePath != null)
				{
					DocumentInfo cachedDocumentInfo = this.cache.GetOrClearFromCache(application);

					if (cachedDocumentInfo != null)
						return cachedDocumentInfo;

					// Rules are tried in order, and the first one that yields a non-empty document
					// path wins. For example, Name "notepad.exe" matches the path
					// "C:\Windows\notepad.exe" in any letter case.
					foreach (RuleEntry rule in this.Rules.Where(r => application.FilePath.EndsWith(r.Name, StringComparison.OrdinalIgnoreCase)))
					{
						string documentPath = "";
						string finalTitle = "";

						// With a Format, every Pattern match in the title is replaced by the
						// Format substitution and the text that did not match stays. If nothing
						// matches, the rule is skipped.
						if (rule.Format != null)
						{
							if (!this.GetTitle(application.MainWindowTitle, rule.Pattern, rule.Format, out documentPath))
								continue;
						}
						else
						{
							Match title = Regex.Match(application.MainWindowTitle, rule.Pattern);

							if (title.Success && title.Groups.Count >= 2)
							{
								// Takes the first capture group whose trimmed value is non-empty.
								// For example, "(.*) - (.*)" on " - Doc" leaves group 1 empty, so
								// group 2 gives "Doc".
								for (int i = 1; i < title.Groups.Count; i++)
								{
									documentPath = title.Groups[i].Value.Trim();

									if (!string.IsNullOrEmpty(documentPath))
										break;
								}
							}
						}

						// Prefix and Suffix pick the display title the same way Pattern and Format
						// pick the path. If there is no Prefix, the path is also used as the
						// title.
						if (rule.Prefix != null)
						{
							if (rule.Suffix != null)
							{
								if (!this.GetTitle(application.MainWindowTitle, rule.Prefix, rule.Suffix, out finalTitle))
									continue;
							}
							else
							{
								Match title = Regex.Match(application.MainWindowTitle, rule.Prefix);

								if (title.Success && title.Groups.Count >= 2)
								{
									for (int i = 1; i < title.Groups.Count; i++)
									{
										finalTitle = title.Groups[i].Value.Trim();

										if (!string.IsNullOrEmpty(finalTitle))
											break;
									}
								}
							}
						}
						else
						{
							finalTitle = documentPath;
						}

						// An empty path falls through to the next matching rule.
						if (!string.IsNullOrEmpty(documentPath))
						{
							DocumentInfo documentInfo;

							if (this.jumpListRecentFileRetriever.Supported)
							{
								// A missing process id is passed as 0.
								var (path, found) = this.jumpListRecentFileRetriever.FindPath(documentPath, application.ProcessId.GetValueOrDefault());
								DocumentInfo info = new DocumentInfo { DocumentName = documentPath };
								// If the jump list returns no path, the title is stored as the
								// document path instead.
								info.SetDocumentPath(path ?? finalTitle);
								info.SetBrowserUrl(@"about:blank");
								documentInfo = info;

								// If this check fails, the result is returned without being
								// cached, so a later call repeats the jump-list lookup.
								if (found && (path != null || this.cache.CheckJumpListFileRetryExceeded(true)))
									this.cache.Cache(application, documentInfo);
							}
							else
							{
								DocumentInfo info = new DocumentInfo { DocumentName = documentPath };
								info.SetDocumentPath(finalTitle);
								info.SetBrowserUrl(@"about:blank");
								documentInfo = info;

								this.cache.Cache(application, documentInfo);
							}
							return documentInfo;
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Counts matches in the evaluator because Regex.Replace alone cannot show whether anything
		/// matched. For example, "a.txt - Editor" with mask "(.*) - Editor" and replacement "$1"
		/// gives "a.txt" and returns true.
		/// </summary>
		private bool GetTitle(string title, string mask, string replacement, out string result)
		{
			int matchCount = 0;
			MatchEvaluator eval = match =>
			{
				matchCount++;
				return match.Result(replacement);
			};
			result = Regex.Replace(title, mask, eval);

			return matchCount > 0;
		}

		public void Dispose()
		{
			lock (this.threadLock)
			{
				this.StopCommonRulesWatcher();
			}
		}

		private void StartCommonRulesWatcher()
		{
			try
			{
				// Stopping first means only one watcher and one handler are active.
				this.StopCommonRulesWatcher();
				this.commonRulesWatcher = new CustomTitleFileWatcher(this.CommonRulesFilePath);
				this.commonRulesWatcher.Changed += this.OnUpdated;
				this.commonRulesWatcher.Start();
			}
			catch (Exception ex)
			{
				ExceptionHandling.Handle(ex);
			}
		}

		private void StopCommonRulesWatcher()
		{
			if (this.commonRulesWatcher == null)
				return;

			this.commonRulesWatcher.Changed -= this.OnUpdated;
			this.commonRulesWatcher.Stop();
			this.commonRulesWatcher = null;
		}

		/// <summary>
		/// Only the common file is watched, so edits to the local file are picked up only after a
		/// change to the common file.
		/// </summary>
		private void OnUpdated(object sender, EventArgs args)
		{
			lock (this.threadLock)
			{
				this.rules = null;
			}
		}

		private static RuleEntry[] GetRules(string rulesPath)
		{
			try
			{
				string text = "";
				ThreadRunner.Run(() =>
				{
					if (File.Exists(rulesPath))
						text = File.ReadAllText(rulesPath, Encoding.Default);
				});

				string[] lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

				// Lines that start with "*" are skipped, and a line needs at least one tab.
				// Columns: 0 Name, 1 Pattern, 4 Prefix, 6 Format, 7 Suffix.
				return lines.Where(x => !x.StartsWith("*") && x.Split('\t').Length > 1).Select(s =>
				{
					var parts = s.Split('\t', StringSplitOptions.None);
					return new RuleEntry
					{
						Name = parts[0].Trim(),
						Pattern = parts[1].Trim(),
						Prefix = GetTrimmedValue(parts, 4),
						Suffix = GetTrimmedValue(parts, 7),
						Format = GetTrimmedValue(parts, 6)
					};
				}).ToArray();
			}
			catch (Exception ex)
			{
				// A failure reading or parsing the file yields no rules from it instead of
				// throwing.
				ExceptionHandling.Handle(ex);
				return new RuleEntry[0];
			}
		}

		/// <summary>
		/// Returns null for a column that is missing, null or whitespace, so a null value means the
		/// column is not set.
		/// </summary>
		internal static string GetTrimmedValue(string[] parts, int index)
		{
			if (parts.Length <= index)
				return null;

			string part = parts[index];

			if (part == null)
				return null;

			string result = part.Trim();

			if (result == null || String.IsNullOrWhiteSpace(result))
				return null;

			return result;
		}

		internal class RuleEntry
		{
			public string Name { get; set; }
			public string Pattern { get; set; }
			public string Prefix { get; set; }
			public string Suffix { get; set; }
			public string Format { get; set; }
		}
	}
}
