/*
 * Reports a process as inactive while its cached socket message marks it private, and active
 * otherwise, including when nothing is cached for it.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

public class SocketStatusProvider : IApplicationStatusProvider
{
    public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle)
    {
        return DocumentSocketServer.IsPrivate(process.ProcessName, process.ProcessId) ? ApplicationStatus.Inactive :
            ApplicationStatus.Active;
    }
}
