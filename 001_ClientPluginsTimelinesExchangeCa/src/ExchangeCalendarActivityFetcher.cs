/*
 * Produces calendar activities for a timeline by asking ExchangeCalendarImporter.GetEvents for one
 * day at a time. It walks backwards from endDate to startDate and yields each day's events with
 * the latest start first. The constructor only stores the services. Each Enumerate call builds
 * group and activity factories bound to the given timeline, reads the time zone once, and reuses
 * all three for every day's request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Exception = System.Exception;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _ipe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe,
            GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _ipe = iIpe;
            _globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            Func<Group> groupFactory = () => _timelineEntityFactory.Create<Group>(timeline);
            Func<Activity> activityFactory = () => _timelineEntityFactory.Create<Activity>(timeline);

            // Read once before the loop so every day boundary is converted with the same zone.
            var timeZone = _globalAppSettings.GetTimeZoneInfo(null, true);

            // Counts down so later days come out first: with startDate 3 and endDate 5, the
            // fetches are for day 5, then 4, then 3. Nothing is fetched if endDate is below
            // startDate. Because this is an iterator, each day's request runs only when the caller
            // enumerates that far.
            for (var day = endDate; day >= startDate; day--)
            {
                // day and day + 1 bound a one-day window. The cast throws InvalidCastException for
                // a timeline that is not an ExchangeCalendarTimeline.
                var activities = ExchangeCalendarImporter.GetEvents((ExchangeCalendarTimeline)timeline, groupFactory, activityFactory,
                    day.ToDateTimeOffset(timeZone).DateTime, (day + 1).ToDateTimeOffset(timeZone).DateTime, _office365CalenderService,
                    _ipe.DecryptPassword, _globalAppSettings.GetStubHelper(null, false).Value);

                foreach (var activity in activities.OrderByDescending(a => a.StartDateTime))
                    yield return activity;
            }
        }
    }
}
