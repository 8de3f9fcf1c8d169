using System.Linq;
namespace ClientPlugins.Timelines.GoogleCalendar
{
    public partial class GoogleCalendarActivityFetcher : Oblatix.ManicTime.Client.Plugins.IActivityFetcher
    {
        private readonly Oblatix.ManicTime.Plugins.ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;
        private readonly Oblatix.ManicTime.Shared.AppSettings.GlobalAppSettings _globalAppSettings;

        public GoogleCalendarActivityFetcher(Oblatix.ManicTime.Plugins.ITimelineEntityFactory timelineEntityFactory,
                                             GoogleCalendarImporter googleCalendarImporter,
                                             Oblatix.ManicTime.Shared.AppSettings.GlobalAppSettings globalAppSettings)

        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
            _globalAppSettings = globalAppSettings;
        }

        public System.Collections.Generic.IEnumerable<Oblatix.ManicTime.Plugins.Activities.Activity> Enumerate(Oblatix.ManicTime.Plugins.Timelines.Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            var googleCalendarTimeline = (GoogleCalendarTimeline?)timeline;
            var utcOffset = _globalAppSettings.GetTimeZoneInfo(null, true).BaseUtcOffset;

            for (var day = endDate; day >= startDate; day--)
            {
                var startDateOffset = millisecondsIntToDateTimeOffset(day, utcOffset);
                var endDateOffset = millisecondsIntToDateTimeOffset(day + 1, utcOffset);

                var activities =
                    _googleCalendarImporter.ImportEvents(GoogleCalendarTimeline.GetGoogleCalendarTimelineKey(googleCalendarTimeline),
                        () => _timelineEntityFactory.Create<Oblatix.ManicTime.Plugins.Groups.Group>(timeline),
                        () => _timelineEntityFactory.Create<Oblatix.ManicTime.Plugins.Activities.Activity>(timeline),
                        googleCalendarTimeline.GoogleCalendar, startDateOffset, endDateOffset)
                    .OrderByDescending(a => a.StartDateTime);

                foreach (var activity in activities)
                    yield return activity;
            }
        }
    }
}
