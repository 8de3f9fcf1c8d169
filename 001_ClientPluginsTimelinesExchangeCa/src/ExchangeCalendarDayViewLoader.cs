/*
 * Loads calendar activities for the day view: BeginLoad hands its work to ThreadHelper.StartThread
 * and reports through the onLoadComplete callback rather than a return value. Inside that work,
 * each timeline is fetched separately with ExchangeCalendarImporter.GetEvents over the whole
 * from/to range. The callback fires once per timeline with a one-entry dictionary, so a caller
 * loading several timelines receives several partial results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _ipe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe,
            GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _ipe = iIpe;
            _globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.StartThread(() =>
            {
                foreach (var timelinesWithTimestamp in timelinesWithTimestamps)
                {
                    var timeline = timelinesWithTimestamp.Key;

                    // Declared inside the loop so each factory creates entities for the current
                    // timeline.
                    Func<Group> groupFactory = () => _timelineEntityFactory.Create<Group>(timeline);
                    Func<Activity> activityFactory = () => _timelineEntityFactory.Create<Activity>(timeline);

                    // The try sits inside the loop, so a failure is reported for that timeline
                    // alone and the remaining timelines are still loaded.
                    try
                    {
                        var activities = ExchangeCalendarImporter.GetEvents((ExchangeCalendarTimeline)timeline, groupFactory, activityFactory,
                            fromLocalTime, toLocalTime, _office365CalenderService, _ipe.DecryptPassword,
                            _globalAppSettings.GetStubHelper(null, false).Value);

                        var results = new Dictionary<Timeline, DayViewLoadResult>();

                        // No folders are supplied, so the day view gets only the activities.
                        results[timeline] = new DayViewLoadResult(activities, new Folder[0], null);

                        onLoadComplete(results, null);
                    }
                    catch (Exception ex)
                    {
                        // On failure the callback gets this timeline mapped to null together with
                        // the exception, in place of a result.
                        onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => (DayViewLoadResult)null), ex);
                    }
                }
            });
        }
    }
}
