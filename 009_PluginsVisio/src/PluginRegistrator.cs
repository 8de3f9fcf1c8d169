using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Visio
{
    [Plugin]
    public class PluginRegistrator
    {
        /// <summary>
        /// Constructor with <see cref="IServiceRegistry"/> for service registration.
        /// </summary>
        /// <param name="serviceRegistry">Plugin service registry.</param>
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new VisioRetriever());
        }
    }
}
