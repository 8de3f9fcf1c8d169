/*
 * Answers the tracker's document requests for a process from the socket server's caches; creating
 * the retriever creates the server, which starts listening.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

public class SocketDocumentRetreiver : IDocumentRetreiver
{
    private readonly DocumentSocketServer _documentSocketServer = new();

    public DocumentInfo? GetDocument(ApplicationInfo application)
    {
        return DocumentSocketServer.GetDocument(application.Process.ProcessName, application.Process.ProcessId);
    }
}
