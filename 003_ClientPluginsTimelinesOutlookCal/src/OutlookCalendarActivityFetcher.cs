/*
 * Lazily streams Outlook calendar activities for a timeline across a range of integer dates,
 * walking from the last date back to the first. Each date becomes a one-day window in the
 * location-aware time zone. That window is handed to OutlookCalendarImporter.GetEvents with
 * factories that create groups and activities bound to the timeline, and the results are yielded
 * newest first.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher: IActivityFetcher
    {
        readonly ITimelineEntityFactory m_timelineEntityFactory;
        readonly GlobalAppSettings m_GlobalAppSettings;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.m_timelineEntityFactory = timelineEntityFactory;
            m_GlobalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            var timeZone = AppSettingsSingleton.LocationAwareTimeZoneInfo(m_GlobalAppSettings);

            // This is an iterator body, so nothing is imported until enumeration. If endDate is
            // below startDate, nothing is yielded; with startDate 5 and endDate 7, dates 7, 6 and
            // 5 are queried in that order.
            for (int date = endDate; date >= startDate; date--)
            {
                OutlookCalendarTimeline outlookTimeline = (OutlookCalendarTimeline)timeline;

                IEnumerable<Activity> activities = OutlookCalendarImporter.GetEvents(
                    outlookTimeline.OutlookCalendars,
                    outlookTimeline.UseCategories,
                    () => m_timelineEntityFactory.Create<Group>(outlookTimeline),
                    () => m_timelineEntityFactory.Create<Activity>(outlookTimeline),
                    date.ToDateTimeOffset(timeZone).DateTime,
                    (date + 1).ToDateTimeOffset(timeZone).DateTime,
                    m_GlobalAppSettings.GetStubHelper(null, false).Value
                );

                // Sorting each day by descending start time matches the backward day order, so the
                // whole stream runs newest first.
                foreach (Activity activity in activities.OrderByDescending(a => a.StartDateTime))
                    yield return activity;
            }
        }
    }
}
