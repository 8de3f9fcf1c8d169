// Stand-in for the host client's timeline SDK: timelines, activities, groups, the registries that calendar
// plug-ins fill, and the loaders and fetchers the host calls.
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
        public TimelineType(PluginInfo plugin, string typeName, Func<string> getName) => TypeName = typeName;

        public string TypeName { get; }

        public TimelineType WithIsSecret(bool isSecret) => this;
    }

    public class TimelineSource
    {
        public string DisplayName { get; set; } = "";
    }

    /// <summary>A timeline: its type, name and the named properties its plug-in keeps.</summary>
    public class Timeline
    {
        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            Type = timelineType;
            TimelineType = typeName;
        }

        public TimelineType Type { get; }

        /// <summary>The name the timeline's type is registered under.</summary>
        public string TimelineType { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string GuidId { get; set; }

        public string ExternalId { get; set; }

        public string EditLink { get; set; }

        public string SyncState { get; set; }

        public long Version { get; set; }

        public TimelineSource Source { get; } = new();

        public TimeSpan MaxProcessingInterval { get; set; } = TimeSpan.FromMinutes(1);

        public TimeSpan UpdateInterval
        {
            get => MaxProcessingInterval;
            set => MaxProcessingInterval = value;
        }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        /// <summary>The property as T (converted as JSON would convert it), or T's default.</summary>
        public T GetPropertyValueOrDefault<T>(string name)
        {
            if (!Properties.TryGetValue(name, out var value) || value == null)
                return default;
            return value is T typed ? typed : JToken.FromObject(value).ToObject<T>();
        }

        public void SetPropertyValue(string name, object value) => Properties[name] = value;

        public void SetPropertyValueIfChanged(string name, object value)
        {
            if (!Equals(GetPropertyValueOrDefault<object>(name), value))
                SetPropertyValue(name, value);
        }
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        /// <summary>The group's name; DisplayName is the same value.</summary>
        public string Name { get; set; }

        public string DisplayName { get => Name; set => Name = value; }

        /// <summary>The group's key; ExternalId is the same value.</summary>
        public string Key { get; set; }

        public string ExternalId { get => Key; set => Key = value; }

        public string GroupKey { get; set; }

        public string ExternalGroupId { get => GroupKey; set => GroupKey = value; }

        /// <summary>ARGB.</summary>
        public int Color { get; set; }

        public int TextColor { get; set; }

        /// <summary>Black or white, whichever reads better on the group's colour.</summary>
        public int GetTextColor()
        {
            int r = (Color >> 16) & 0xFF, g = (Color >> 8) & 0xFF, b = Color & 0xFF;
            return r * 299 + g * 587 + b * 114 > 128000 ? ColorHelper.FromRgb(0, 0, 0) : ColorHelper.FromRgb(0xFF, 0xFF, 0xFF);
        }
    }

    public static class ColorHelper
    {
        public static int FromRgb(byte r, byte g, byte b) => unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    using Finkit.ManicTime.Common;
    using Finkit.ManicTime.Plugins.Groups;

    /// <summary>An activity on a timeline. Aliases share one value: title (DisplayName, Name), start and end
    /// (StartLocalTime, EndLocalTime, DateTimeTimeRange, SetStart, SetEnd), group (Group, AddGroup) and extra
    /// text (TextData, Tooltip, SetAdditionalInformation).</summary>
    public class Activity
    {
        public string DisplayName { get; set; }

        public string Name { get => DisplayName; set => DisplayName = value; }

        public DateTime StartLocalTime { get; set; }

        public DateTime EndLocalTime { get; set; }

        public DateTime StartDateTime => StartLocalTime;

        public DateTimeRange DateTimeTimeRange
        {
            get => new(StartLocalTime, EndLocalTime);
            set
            {
                StartLocalTime = value.From;
                EndLocalTime = value.To;
            }
        }

        public Group Group { get; set; }

        public string TextData { get; set; }

        public string Tooltip { get => TextData; set => TextData = value; }

        public string Url { get; set; }

        public string ExternalId { get; set; }

        public bool IsActive { get; set; } = true;

        public bool IsAllDayEvent { get; set; }

        public bool IsTentative { get; set; }

        public void AddGroup(Group group) => Group = group;

        public void SetAdditionalInformation(string text) => TextData = text;

        public void SetGuid(string id) => ExternalId = id;

        public void SetStart(DateTime start) => StartLocalTime = start;

        public void SetEnd(DateTime end) => EndLocalTime = end;

        public void SetTentative(bool tentative) => IsTentative = tentative;
    }

    /// <summary>The activity of a timeline whose activities each have one group.</summary>
    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins
{
    using Finkit.ManicTime.Plugins.Activities;

    public interface ITimelineTypeRegistry
    {
        void RegisterTimelineType(TimelineType timelineType);

        void RegisterTimelineFactory<T>(string typeName, Func<T> factory) where T : Timeline;

        void RegisterTimelineEntityFactory(string typeName, Func<Activity> factory);
    }

    public interface ITimelineEntityFactory
    {
        /// <summary>A new Activity (of the kind registered for the timeline's type) or Group.</summary>
        T Create<T>(Timeline timeline) where T : class;
    }

    /// <summary>Calendar-day numbers, as IActivityFetcher.Enumerate takes them: day 0 is 0001-01-01
    /// (DateOnly.DayNumber).</summary>
    public static class DayNumberExtensions
    {
        public static DateTimeOffset ToDateTimeOffset(this int day, TimeZoneInfo timeZone)
        {
            var midnight = DateOnly.FromDayNumber(day).ToDateTime(TimeOnly.MinValue);
            return new DateTimeOffset(midnight, timeZone.GetUtcOffset(midnight));
        }

        public static int ToDayNumber(this DateTime date) => DateOnly.FromDateTime(date).DayNumber;
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    using Finkit.ManicTime.Client.ActivityTimelines;
    using Finkit.ManicTime.Client.Plugins;
    using Finkit.ManicTime.Client.Views.DayView;

    /// <summary>Where calendar plug-ins register source types, wizards, day-view loaders and activity fetchers.
    /// Several names register the same thing.</summary>
    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);

        void RegisterSourceType(string typeName, Func<WizardModel<TimelineEditorWizardState>> wizard);

        void RegisterSourceTypeWizard(string typeName, Func<WizardModel<TimelineEditorWizardState>> wizard);

        void RegisterWizard(string typeName, Func<WizardModel<TimelineEditorWizardState>> wizard);

        void RegisterDayView(string typeName, IDayViewLoader loader);

        void RegisterSourceTypeDayViewLoader(string typeName, IDayViewLoader loader);

        void RegisterTimelineViewLoader(string typeName, IDayViewLoader loader);

        void RegisterActivityFetcher(string typeName, IActivityFetcher fetcher);

        void RegisterSourceTypeActivityFetcherFactory(string typeName, IActivityFetcher fetcher);

        void RegisterTimelineFactory(string typeName, IActivityFetcher fetcher);
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    /// <summary>A kind of source a timeline can be added from, with its help link.</summary>
    public class SourceType
    {
        public SourceType(string name, Func<string> getDisplayName, int order) => Name = name;

        public string Name { get; }

        /// <summary>The help link.</summary>
        public string DocumentationUrl { get; set; }

        public string DocumentationIconKey { get; set; }

        public Func<string> DocumentationName { get; set; }

        public SourceType WithHelpUrl(string url)
        {
            DocumentationUrl = url;
            return this;
        }

        public SourceType WithIcon(string iconKey)
        {
            DocumentationIconKey = iconKey;
            return this;
        }

        public SourceType WithAddTimelineWizardTitle(Func<string> title) => this;

        public void AddLink(Func<string> url, Func<string> name)
        {
            DocumentationUrl = url();
            DocumentationName = name;
        }
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    using Finkit.ManicTime.Plugins.Activities;

    public interface IDayViewLoader
    {
        /// <summary>Loads in the background and calls onLoadComplete with each timeline's result, or with an error.</summary>
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }

    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Folder[] folders, object timestamp) => Activities = activities;

        public Activity[] Activities { get; }
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    using Finkit.ManicTime.Plugins.Activities;

    public interface IActivityFetcher
    {
        /// <summary>Activities of the days startDate..endDate (day numbers, see DayNumberExtensions).</summary>
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    /// <summary>Sends timeline changes to the host's server; the stand-in only bumps the version.</summary>
    public class TimelinesMessageClient
    {
        public Task<Timeline> UpdateTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            timeline.Version++;
            return Task.FromResult(timeline);
        }
    }
}
