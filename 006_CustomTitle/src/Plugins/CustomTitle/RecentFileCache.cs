/*
 * Keeps at most one cached recent-file document with a shared retry counter. The entry is reused
 * only while the active application matches the captured process argument id and executable path.
 * A mismatch drops the entry and resets the counter. Each counted failure also clears the entry.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

public class RecentFileCache
{
    private CachedDocument cachedRecentFile;
    public int _retryCount;

    public void Cache(ApplicationInfo applicationInfo, DocumentInfo documentInfo)
    {
        cachedRecentFile = new CachedDocument(applicationInfo, documentInfo, DocumentCacheOption.UseFirstWindowWhenApplicationIsActive);
    }

    public DocumentInfo? GetOrClearFromCache(ApplicationInfo applicationInfo)
    {
        if (cachedRecentFile is null)
        {
            return null;
        }

        if (!cachedRecentFile.IsValidFor(applicationInfo))
        {
            // The counter restarts here, so a new application begins with fresh retries.
            cachedRecentFile = null;
            _retryCount = 0;
            return null;
        }

        return cachedRecentFile.GetDocumentInfo();
    }

    /// <summary>
    /// Each counted call clears the cache and adds one. Starting from zero, the sixth call reaches
    /// 6, which is above 5, and returns true. Passing false only reads the current state.
    /// </summary>
    public bool CheckJumpListFileRetryExceeded(bool incrementCounter = true)
    {
        if (incrementCounter)
        {
            cachedRecentFile = null;
            _retryCount += 1;
        }

        return _retryCount > 5;
    }

    internal class CachedDocument : DocumentCache
    {
        public nint Handle { get; set; }

        public CachedDocument(ApplicationInfo applicationInfo, DocumentInfo documentInfo, DocumentCacheOption option)
            : base(applicationInfo, documentInfo, option)
        {
            Handle = ProcessIdRetriever.GetProcessArgumentId(applicationInfo);
        }

        public bool IsValidFor(ApplicationInfo applicationInfo)
        {
            // A null ProcessId always fails this check.
            return applicationInfo.ProcessId is not null
                   && ProcessIdRetriever.GetProcessArgumentId(applicationInfo) == Handle
                   && ValidForExecutableFullPath(applicationInfo);
        }
    }
}
