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

        if (!cachedRecentFile.IsStale(applicationInfo))
        {
            cachedRecentFile = null;
            _retryCount = 0;
            return null;
        }

        return cachedRecentFile.GetDocumentInfo();
    }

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

        public bool IsStale(ApplicationInfo applicationInfo)
        {
            return applicationInfo.ProcessId is not null
                   && ProcessIdRetriever.GetProcessArgumentId(applicationInfo) == Handle
                   && ValidForExecutableFullPath(applicationInfo);
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal class Resource
{
    private static System.Resources.ResourceManager resourceMan;
    private static System.Globalization.CultureInfo resourceCulture;

    internal Resource()
    {
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if (object.ReferenceEquals(resourceMan, null))
            {
                System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Plugins.CustomTitle.Resource", typeof(Resource).Assembly);
                resourceMan = temp;
            }

            return resourceMan;
        }
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static System.Globalization.CultureInfo Culture
    {
        get
        {
            return resourceCulture;
        }

        set
        {
            resourceCulture = value;
        }
    }

    internal static string LocalizedText
    {
        get
        {
            return ResourceManager.GetString("LastTimeString", resourceCulture);
        }
    }
}
