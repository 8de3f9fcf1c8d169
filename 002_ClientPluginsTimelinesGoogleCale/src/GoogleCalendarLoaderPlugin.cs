/*
 * Registers the Google Calendar timeline with the host when the plug-in is built. The constructor
 * creates the calendar service over a folder of the data directory and registers it and the
 * importer as services. It then builds the day-view loader and activity fetcher and records the
 * timeline type, its factories, view loader, wizard and source type under one type name. All of
 * this work happens in the constructor, whose arguments the host supplies, and nothing is kept on
 * the instance afterwards.
 */
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Google.Apis.Calendar.v3.Data;
using System.Windows;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Finkit.ManicTime.Shared.Plugins.Plugin]
    public class GoogleCalendarLoaderPlugin
    {
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";

        private const string GoogleCalendarPluginNameKey = "ManicTime.Plugin.GoogleCalendar.Name";

        public GoogleCalendarLoaderPlugin(
            IServiceLocator serviceLocator,
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext,
            IServiceRegistry serviceRegistry)
        {
            GoogleCalendarService googleCalendarService;
            GoogleCalendarDayViewLoader googleCalendarDayViewLoader;

            {
                // The names are given as lambdas, so the translator is asked for the text whenever
                // it is needed rather than once here.
                var sourceType = new SourceType(TimelineTypeName, () => translator.Translate(GoogleCalendarPluginNameKey), 4);
                sourceType.DocumentationUrl = WebTopics.HelpAddGoogleTimeline;
                sourceType.DocumentationIconKey = "Manic";
                sourceType.DocumentationName = () => translator.Translate("IDS_HELP");
                // Registered as this one instance, which keeps its files in the GoogleCalendar
                // folder of the host's data directory.
                serviceRegistry.RegisterInstance(googleCalendarService = new GoogleCalendarService(Path.Combine(serviceLocator.GetInstance<GlobalAppSettings>().DataDirectory, "GoogleCalendar")));
                serviceRegistry.RegisterInstance<GoogleCalendarImporter>();
                googleCalendarDayViewLoader = objectBuilder.Build<GoogleCalendarDayViewLoader>(new ConstructorParameter[0]);
                var timelineType = new TimelineType(pluginContext.Plugin, TimelineTypeName, () => translator.Translate("MT.Timelines.GoogleCalendar.Timeline.Name"));
                timelineTypeRegistry.RegisterTimelineType(timelineType);
                // The factory builds a new timeline on each call, passing the shared type, the
                // type name twice and a selector that gives each entry's EditLink.
                timelineTypeRegistry.RegisterTimelineFactory<GoogleCalendarTimeline>(TimelineTypeName, () => new GoogleCalendarTimeline(timelineType, TimelineTypeName, TimelineTypeName, t => t.EditLink));

                // Every entity of this timeline type is created as a SingleGroupActivity.
                timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity());
                sourceTypeRegistry.RegisterTimelineViewLoader(TimelineTypeName, googleCalendarDayViewLoader);
                // The wizard is passed as a method group, so a view model is fetched from the
                // service locator each time the registry calls it, not once here.
                sourceTypeRegistry.RegisterWizard(TimelineTypeName, serviceLocator.GetInstance<AddGoogleCalendarTimelineViewModel>);
                sourceTypeRegistry.RegisterSourceType(sourceType);
                sourceTypeRegistry.RegisterTimelineFactory(TimelineTypeName, objectBuilder.Build<GoogleCalendarActivityFetcher>(new ConstructorParameter[0]));
            }
        }
    }
}
