// Stand-in for the host client's tracker SDK: what a document retriever and a status provider are handed,
// and what they hand back.
using Newtonsoft.Json;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public interface IApplicationStatusProvider
    {
        ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle);
    }

    public enum ApplicationStatus
    {
        Active,
        Background,
        Inactive
    }

    public enum DocumentCacheOption
    {
        None,
        CacheOnly,
        DefaultInstance,
        PerDocument,
        CacheByWindow,
        AfterProcessExit,
        UseFirstWindowWhenApplicationIsActive
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }

        /// <summary>Lower call orders are asked first.</summary>
        public int CallOrder { get; set; } = 10;
    }

    /// <summary>A running process as the host sees it. Process names carry no ".exe".</summary>
    public class ActiveProcess
    {
        public string ProcessName { get; set; } = "";
        public int? ProcessId { get; set; }
        public string ProductName { get; set; } = "";
        public int? ProductMajorVersion { get; set; }
    }

    /// <summary>The active window and its process.</summary>
    public class ApplicationInfo
    {
        [JsonIgnore]
        public ActiveProcess Process { get; set; } = new();

        public string ProcessName { get => Process.ProcessName; set => Process.ProcessName = value; }
        public int? ProcessId { get => Process.ProcessId; set => Process.ProcessId = value; }
        public string ProductName { get => Process.ProductName; set => Process.ProductName = value; }
        public int? ProductMajorVersion { get => Process.ProductMajorVersion; set => Process.ProductMajorVersion = value; }

        /// <summary>The executable's full path; FileName and ExecutablePath are the same value.</summary>
        public string FilePath { get; set; } = "";

        [JsonIgnore]
        public string FileName { get => FilePath; set => FilePath = value; }

        [JsonIgnore]
        public string ExecutablePath { get => FilePath; set => FilePath = value; }

        public string MainWindowTitle { get; set; } = "";
        public IntPtr WindowHandle { get; set; }
    }

    /// <summary>A document found in a window. Aliases share one value: Document = DocumentPath = FilePath,
    /// DocumentName = Title, DocumentGroup = GroupName, DocumentType = DataFormat = DataSource.</summary>
    public class DocumentInfo
    {
        public string DocumentName { get; set; }
        public string Document { get; set; }
        public string DocumentType { get; set; }
        public string DocumentGroup { get; set; }
        public string Url { get; set; }

        [JsonIgnore]
        public string Title { get => DocumentName; set => DocumentName = value; }

        [JsonIgnore]
        public string FilePath { get => Document; set => Document = value; }

        [JsonIgnore]
        public string DocumentPath { get => Document; set => Document = value; }

        [JsonIgnore]
        public string GroupName { get => DocumentGroup; set => DocumentGroup = value; }

        [JsonIgnore]
        public string DataFormat { get => DocumentType; set => DocumentType = value; }

        [JsonIgnore]
        public string DataSource { get => DocumentType; set => DocumentType = value; }

        public void SetDocumentPath(string path) => Document = path;

        public void SetBrowserUrl(string url) => Url = url;
    }

    /// <summary>A document remembered for the executable it was found in.</summary>
    public class DocumentCache
    {
        private readonly string executablePath;

        public DocumentCache(ApplicationInfo applicationInfo, DocumentInfo documentInfo, DocumentCacheOption option)
        {
            executablePath = applicationInfo.FilePath;
            DocumentInfo = documentInfo;
        }

        public DocumentInfo DocumentInfo { get; }

        public DocumentInfo GetDocumentInfo() => DocumentInfo;

        public bool ValidForExecutableFullPath(ApplicationInfo applicationInfo) =>
            string.Equals(executablePath, applicationInfo.FilePath, StringComparison.OrdinalIgnoreCase);
    }

    public static class ProcessIdRetriever
    {
        /// <summary>The handle that tells one instance of a program from another: the process's id.</summary>
        public static nint GetProcessArgumentId(ApplicationInfo applicationInfo) => applicationInfo.ProcessId ?? 0;
    }

    public static class ExceptionHandling
    {
        public static void Handle(Exception exception) => HostStandIn.HostLog.Write("error", exception.ToString());
    }

    public static class ThreadRunner
    {
        /// <summary>Runs the work on a background thread and waits for it.</summary>
        public static void Run(Action action) => Task.Run(action).GetAwaiter().GetResult();
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    /// <summary>Asks CheckForProcess first; only a window it accepts is asked for its document.</summary>
    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        public DocumentInfo GetDocument(ApplicationInfo application) =>
            CheckForProcess(application) ? GetDocumentInfo(application) : null;

        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected abstract DocumentInfo GetDocumentInfo(ApplicationInfo application);
    }
}
