using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.AppSettings;
using Finkit.ManicTime.Client.Logging;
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

                    var tempTimeline = timeline;

                    Func<Group> groupFactory = () => _timelineEntityFactory.Create<Group>(tempTimeline);
                    Func<Activity> activityFactory = () => _timelineEntityFactory.Create<Activity>(tempTimeline);

                    var calendars = _office365CalenderService.GetCalendarIds(null);

                    var activities = new List<Activity>();

                    foreach (var calendar in calendars)
                    {
                        var activitiesFromCalendar = _office365CalenderService.LoadActivities(calendar);

                        if (activitiesFromCalendar == null) continue;

                        foreach (var unfilteredActivity in activitiesFromCalendar)
                        {
                            if (unfilteredActivity.StartDate.DateTime >= fromLocalTime &&
                                unfilteredActivity.EndDate.DateTime <= toLocalTime)
                            {
                                var group = groupFactory();
                                var activity = activityFactory();

                                activity.StartDateTimeUtcOriginal = unfilteredActivity.StartDate.ToUniversalTime().DateTime;
                                activity.EndDateTimeUtcOriginal = unfilteredActivity.EndDate.ToUniversalTime().DateTime;
                                activity.LocalLabel = $"{unfilteredActivity.LocalLabel} [{unfilteredActivity.Subject}]";

                                if (!_office365CalenderService.UserHasSharedCalendars())
                                {
                                    group.Name = _office365CalenderService.GetDisplayName() +
                                                 _office365CalenderService.GetUserIdentifier();
                                }
                                else
                                {
                                    group.Name = unfilteredActivity.Location;
                                }

                                group.LocalLabel = unfilteredActivity.Location;

                                activity.Group = group;
                                activity.Application = unfilteredActivity.Application;
                                activity.ApplicationRealName = unfilteredActivity.Application;
                                activity.CanHaveSubactivities = false;
                                activity.Folder = null;
                                activity.OldData = string.Empty;
                                activity.Parent = null;
                                activity.Path = unfilteredActivity.Location;
                                activity.PathOrWebLocation = unfilteredActivity.Location;
                                activity.SubactivityLevel = 0;
                                activity.Tag = null;
                                activity.Title = unfilteredActivity.Subject;
                                activity.UniqueKey = unfilteredActivity.UniqueId;
                                activity.UserLocation = unfilteredActivity.Location;
                                activity.GroupUniqueKey = new Guid(calendar);
                                activity.Url = unfilteredActivity.WebUrl;

                                activities.Add(activity);
                            }
                        }
                    }

                    var tt = activities.ToArray();

                    var results = new Dictionary<Timeline, DayViewLoadResult>();

                    results[tempTimeline] = new DayViewLoadResult(tt, new Folder[0], null);

                    onLoadComplete(results, null);
                }
            });
        }
    }
}
