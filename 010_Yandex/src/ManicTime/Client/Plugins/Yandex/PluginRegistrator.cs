using System.Security.Cryptography;

using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Plugins.Yandex;
using Microsoft.Extensions.Logging;

namespace ManicTime.Client.Plugins.Yandex
{
    [Plugin]
    public class PluginRegistrator
    {
        public PluginRegistrator(
            IServiceRegistry serviceRegistry, 
            ILoggerFactory loggerFactory)
        {
            serviceRegistry.RegisterInstance<Tracker.EventTracking.Publishers.ApplicationTracking.IDocumentRetreiver>(new Yandex15UrlRetriever(loggerFactory));
            serviceRegistry.RegisterInstance<Tracker.EventTracking.Publishers.ApplicationTracking.IApplicationStatusProvider>(new Yandex15ApplicationStatusProvider());
        }
    }
}
