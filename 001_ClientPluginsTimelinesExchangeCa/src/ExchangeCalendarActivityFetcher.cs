using System;
using System.Collections.Generic;
using Finkit.ManicTime.Client.AppSettings;
using Finkit.ManicTime.Client.Logging;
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

            var calendars = _office365CalenderService.GetCalendarIds(null);

            foreach (var calendar in calendars)
            {
                var activities = _office365CalenderService.LoadActivities(calendar);

                if (activities == null) continue;

                foreach (var unfilteredActivity in activities)
                {
                    var group = groupFactory();
                    var activity = activityFactory();

                    activity.StartDateTimeUtcOriginal = unfilteredActivity.StartDate.ToUniversalTime().DateTime;
                    activity.EndDateTimeUtcOriginal = unfilteredActivity.EndDate.ToUniversalTime().DateTime;
                    activity.LocalLabel = $"{unfilteredActivity.LocalLabel} [{unfilteredActivity.Subject}]";

                    if (!_office365CalenderService.UserHasSharedCalendars())
                    {
                        group.Name = _office365CalenderService.GetDisplayName();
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

                    yield return activity;
                }
            }
        }
    }
}
