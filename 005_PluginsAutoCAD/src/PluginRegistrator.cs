/*
 * Registers a single AutoCAD retriever instance with the plugin service registry under the
 * document retriever interface when the plugin is constructed.
 */
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoCAD;

[Plugin]
public class PluginRegistrator
{
    public PluginRegistrator(IServiceRegistry serviceRegistry)
    {
        serviceRegistry.RegisterInstance<IDocumentRetreiver>(new AutoCADRetriever());
    }
}
