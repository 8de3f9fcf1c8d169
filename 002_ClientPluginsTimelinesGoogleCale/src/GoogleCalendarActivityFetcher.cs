/*
 * Yields the activities of a calendar timeline for a range of day numbers, newest first. Each
 * day's window is fetched separately from the importer, which builds its groups and activities
 * through factories bound to the timeline.
 */
using System.Linq;
namespace ClientPlugins.Timelines.GoogleCalendar
{
    public partial class GoogleCalendarActivityFetcher : Finkit.ManicTime.Client.Plugins.IActivityFetcher
    {
        private readonly Finkit.ManicTime.Plugins.ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;
        private readonly Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings _globalAppSettings;

        public GoogleCalendarActivityFetcher(Finkit.ManicTime.Plugins.ITimelineEntityFactory timelineEntityFactory,
                                             GoogleCalendarImporter googleCalendarImporter,
                                             Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings globalAppSettings)

        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Days run from endDate down to startDate inclusive, so startDate 10 and endDate 12 fetch
        /// days 12, 11, 10; startDate above endDate yields nothing.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Finkit.ManicTime.Plugins.Activities.Activity> Enumerate(Finkit.ManicTime.Plugins.Timelines.Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            var googleCalendarTimeline = (GoogleCalendarTimeline?)timeline;
            // One base offset serves every day in the range.
            var utcOffset = _globalAppSettings.GetTimeZoneInfo(null, true).BaseUtcOffset;

            for (var day = endDate; day >= startDate; day--)
            {
                var dayStart = DayStartToLocalTime(day, utcOffset);
                // The window ends where the next day starts, covering exactly one day.
                var dayEnd = DayStartToLocalTime(day + 1, utcOffset);

                // Sorting each day descending, inside the descending day loop, keeps the whole
                // sequence newest-first.
                var activities =
                    _googleCalendarImporter.GetEvents(googleCalendarTimeline.UserKey,
                        () => _timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Groups.Group>(timeline),
                        () => _timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Activities.Activity>(timeline),
                        googleCalendarTimeline.CalendarsToShow, dayStart, dayEnd)
                    .OrderByDescending(a => a.StartDateTime);

                // Being an iterator, a day is fetched only when enumeration reaches it, so
                // stopping early skips older days.
                foreach (var activity in activities)
                    yield return activity;
            }
        }
    }
}
