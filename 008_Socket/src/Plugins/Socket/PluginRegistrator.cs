/*
 * Registers the socket-based document retriever and application status provider with the host's
 * service registry; creating the retriever also starts the socket server.
 */
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

[Plugin]
public class PluginRegistrator
{
    public PluginRegistrator(IServiceRegistry serviceRegistry)
    {
        serviceRegistry.RegisterInstance<IDocumentRetreiver>(new SocketDocumentRetreiver());
        serviceRegistry.RegisterInstance<IApplicationStatusProvider>(new SocketStatusProvider());
    }
}
