/*
 * Registers the Outlook calendar timeline with the host when the plugin is constructed. This
 * covers the timeline type and its factory, the activity entity factory, the day view, the source
 * type with its help link and wizard view model, and the activity fetcher. Every registration is
 * keyed by TimelineTypeName, and display names are translated lazily through the stored
 * translator.
 */
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.OutlookCalendar;

[Plugin]
public class OutlookCalendarLoaderPlugin
{
    /// <summary>
    /// Kept as a field because the name-getter lambdas read it whenever a name is shown, after the
    /// constructor has returned.
    /// </summary>
    readonly ITranslator Translator;

    private const string NameTranslationKey = "ManicTime.Plugin.OutlookCalendar.Name";
    public const string SourceTypeName = "ManicTime/OutlookCalendar";
    public const string TimelineTypeName = "ManicTime/OutlookCalendar";

    public OutlookCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator,
        ITimelineTypeRegistry timelineTypeRegistry,
        ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext)
    {
        this.Translator = translator;

        var outlookCalendarDayViewLoader = objectBuilder.Build<OutlookCalendarDayViewLoader>();

        var timelineType = new TimelineType(null, TimelineTypeName,
            /* name getter */
            () => this.Translator.Translate(NameTranslationKey));
        timelineTypeRegistry.RegisterTimelineType(timelineType);

        // New timelines get a fixed default name, and the display-name function appends the
        // timeline's ExternalId, so an ExternalId of "abc" yields "Outlook Calendar (abc)".
        timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName,
            () => new OutlookCalendarTimeline(timelineType, TimelineTypeName, "Outlook Calendar",
                timeline => string.Format("Outlook Calendar ({0})", timeline.ExternalId)));

        timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName,
            () => new SingleGroupActivity());

        sourceTypeRegistry.RegisterDayView(TimelineTypeName, outlookCalendarDayViewLoader);

        // Passes the GetInstance method group, so the wizard view model is resolved from the
        // service locator each time the factory is invoked rather than once here.
        sourceTypeRegistry.RegisterSourceType(TimelineTypeName,
            serviceLocator.GetInstance<AddOutlookCalendarSourceTimelineViewModel>);

        var sourceType = new SourceType(TimelineTypeName, 
            /* name getter */
            () => this.Translator.Translate(NameTranslationKey),
            4);
        
        sourceType.AddLink(() => WebTopics.HelpAddOutlookTimeline, () => translator.Translate("help"));
        
        sourceTypeRegistry.RegisterSourceType(sourceType);

        sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName,
            objectBuilder.Build<OutlookCalendarActivityFetcher>());
    } // end constructor;
} // end class;
