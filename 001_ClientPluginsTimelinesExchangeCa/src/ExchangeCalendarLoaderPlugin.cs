/*
 * Registers the calendar plugin with the host when the plugin is constructed. It adds three Office
 * 365 services to the service registry and a secret timeline type. It then adds a timeline
 * factory, an entity factory, an activity fetcher, a source type, a wizard and a day-view loader,
 * all keyed by the string "ExchangeCalendar". That key must match across every registration, or
 * the type loses its factories.
 */
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    [Plugin]
    public class ExchangeCalendarLoaderPlugin
    {
        private readonly ITranslator _translator;
        private const string ManicTimePluginTimelineExchangecalendarName = "ManicTime.Plugin.ExchangeCalendar.Name";

        public ExchangeCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext, IServiceRegistry serviceRegistry)
        {
            _translator = translator;

            serviceRegistry.RegisterInstance<Office365Authentication>();
            serviceRegistry.RegisterInstance<Office365Credentials>();
            serviceRegistry.RegisterInstance<Office365CalendarService>();

            // The name is passed as a lambda, so it is translated each time it is asked for, not
            // once at startup.
            var timelineType = new TimelineType(pluginContext.Plugin, "ExchangeCalendar", () => _translator.Translate(ManicTimePluginTimelineExchangecalendarName)).WithIsSecret(true);

            timelineTypeRegistry.RegisterTimelineType(timelineType);

            timelineTypeRegistry.RegisterTimelineFactory(
                "ExchangeCalendar",
                () => new ExchangeCalendarTimeline(
                    timelineType,
                    "ExchangeCalendar",
                    "ExchangeCalendar",
                    t => t.Source.DisplayName.Trim()));

            timelineTypeRegistry.RegisterTimelineEntityFactory("ExchangeCalendar", () => new SingleGroupActivity());

            // The fetcher is built once here and that single instance is handed to the registry.
            sourceTypeRegistry.RegisterSourceTypeActivityFetcherFactory(
                "ExchangeCalendar",
                objectBuilder.Build<ExchangeCalendarActivityFetcher>());

            sourceTypeRegistry.RegisterSourceType(
                new SourceType("ExchangeCalendar", () => _translator.Translate("ManicTime.Plugin.ExchangeCalendar.DisplayName"), Constants.SourceTypeOrder)
                    .WithHelpUrl(WebTopics.HelpAddExchangeTimeline)
                    .WithIcon(Constants.IdIcon)
                    .WithAddTimelineWizardTitle(() => translator.Translate("ManicTime.Plugin.ExchangeCalendar.AddNewTimeline.Title")));

            sourceTypeRegistry.RegisterSourceTypeWizard(
                "ExchangeCalendar",
                serviceLocator.GetInstance<AddExchangeCalendarSourceTimelineViewModel>);

            sourceTypeRegistry.RegisterSourceTypeDayViewLoader(
                "ExchangeCalendar",
                objectBuilder.Build<ExchangeCalendarDayViewLoader>());
        }
    }
}
