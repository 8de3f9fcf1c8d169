/*
 * Turns calendar events for one date range into timeline activities, drawing on one of two
 * sources. GetEvents picks the source from the timeline: stored username and password send the
 * request to ExchangeCalendarService, and otherwise an access token sends it to the Office 365
 * service. If neither is set, it throws. Each source's items go to the matching CreateActivities
 * overload. That overload builds one group, makes one activity per kept item and clips each
 * activity to the range.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using ClientPlugins.Timelines.ExchangeCalendar.Exchange365WS;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    [SuppressMessage("Minor Code Smell", "S101:Types should be named in camel case")]
    public static class ExchangeCalendarImporter
    {
        public static Activity[] GetEvents(ExchangeCalendarTimeline timeline, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, Office365CalendarService office365CalenderService, Func<string, string> decryptPassword, TimeSpan dayStartShift)
        {
            // Credentials are checked before the access token, so they win when both are stored;
            // both keys must be present, and the password is decrypted before use.
            if (timeline.Properties.TryGetValue(Constants.IdPassword, out var password) &&
                timeline.Properties.TryGetValue(Constants.IdUsername, out var username))
            {
                var calendarItems = ExchangeCalendarService.GetCalendarItems(
                    (string)username,
                    decryptPassword((string)password),
                    from,
                    to);

                var activities = CreateActivities(getNewActivity, getNewGroup, calendarItems.ToArray(), from, to, dayStartShift);

                return activities;
            }

            // Only reached without stored credentials; a non-null token selects the Office 365
            // path even if the token itself is not checked here.
            if (timeline.AccessToken != null)
            {
                var calendarItems = Office365CalendarService.GetEvents(office365CalenderService, from, to, timeline).ToArray();
                return CreateActivities(getNewActivity, getNewGroup, calendarItems, from, to, dayStartShift);
            }

            throw new Exception(Constants.Language.This_shouldnt_happen);
        }

        private static Activity[] CreateActivities(Func<Activity> getNewActivity, Func<Group> getNewGroup, Office365CalendarItem[] items, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            var activities = new List<Activity>();
            // One group is made per call and attached to every activity, so all returned
            // activities share the same group object and colour.
            var timelineGroup = getNewGroup();
            timelineGroup.DisplayName = Constants.Language.Exchange;
            timelineGroup.Key = Constants.Language.Exchange;
            timelineGroup.Color = ColorHelper.FromRgb(Constants.GroupColorRed, Constants.GroupColorGreen, Constants.GroupColorBlue);
            timelineGroup.TextColor = timelineGroup.GetTextColor();

            for (var index = 0; index < items.Length; index++)
            {
                var calendarItem = items[index];

                // Skips all-day items starting before from plus dayStartShift, comparing
                // Start.DateTime without a local-time conversion. Example: from 00:00 with a 6 h
                // shift makes the threshold 06:00, so an all-day item starting at 02:00 is
                // dropped.
                if (calendarItem.IsAllDay && calendarItem.Start.DateTime < from.Add(dayStartShift))
                    continue;

                var activity = getNewActivity();
                activity.AddGroup(timelineGroup);
                activity.DisplayName = calendarItem.Title;
                // Builds "Id [Location]" and then, on a new line, the participants label with the
                // attendees joined by ", "; a blank location or an empty or null attendee list
                // leaves its part out.
                activity.SetAdditionalInformation($"{calendarItem.Id}{(string.IsNullOrWhiteSpace(calendarItem.Location.DisplayName) ? "" : $" [{calendarItem.Location.DisplayName}]")}{(calendarItem.Attendees == null || calendarItem.Attendees.Count <= 0 ? "" : $"\r\n{Constants.Language.Participants}: {string.Join(", ", calendarItem.Attendees)}")}");
                activity.SetGuid(calendarItem.Id);
                if (calendarItem.IsAllDay)
                {
                    // A kept all-day item always covers the whole requested range rather than its
                    // own times, and is marked as not tentative.
                    activity.SetStart(from);
                    activity.SetEnd(to);
                    activity.SetTentative(false);
                }
                else
                {
                    // Timed items are clipped: start is the later of local start and from, end the
                    // earlier of local end and to. Example: range 08:00–18:00 with an event at
                    // 07:30–09:00 gives 08:00–09:00.
                    activity.SetStart(calendarItem.Start.DateTime.ToLocalTime() < from ? from : calendarItem.Start.DateTime.ToLocalTime());
                    activity.SetEnd(calendarItem.End.DateTime.ToLocalTime() < to ? calendarItem.End.DateTime.ToLocalTime() : to);
                }
                
                activities.Add(activity);
            }

            return activities.ToArray();
        }

        private static Activity[] CreateActivities(Func<Activity> getNewActivity, Func<Group> getNewGroup, CalendarItemType[] items, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            var activities = new List<Activity>();
            var timelineGroup = getNewGroup();
            timelineGroup.DisplayName = Constants.Language.Exchange;
            timelineGroup.Key = Constants.Language.Exchange;
            timelineGroup.Color = ColorHelper.FromRgb(Constants.GroupColorRed, Constants.GroupColorGreen, Constants.GroupColorBlue);
            timelineGroup.TextColor = timelineGroup.GetTextColor();

            for (var index = 0; index < items.Length; index++)
            {
                var calendarItem = items[index];

                // Same all-day rule as the other overload, but Start is converted to local time
                // before the comparison.
                if (calendarItem.IsAllDayEvent && calendarItem.Start.ToLocalTime() < from.Add(dayStartShift))
                    continue;

                var activity = getNewActivity();
                activity.AddGroup(timelineGroup);
                // The subject goes through TimelineDataCleaner first, whereas the Office 365
                // overload uses the title unchanged.
                activity.DisplayName = TimelineDataCleaner.RemoveInvalidCharacters(calendarItem.Subject);
                // Same layout as the other overload, built from UID, the Location string and the
                // RequiredAttendees array.
                activity.SetAdditionalInformation($"{calendarItem.UID}{(string.IsNullOrWhiteSpace(calendarItem.Location) ? "" : $" [{calendarItem.Location}]")}{(calendarItem.RequiredAttendees == null || calendarItem.RequiredAttendees.Length <= 0 ? "" : $"\r\n{Constants.Language.Participants}: {string.Join(", ", calendarItem.RequiredAttendees)}")}");
                activity.SetGuid(calendarItem.UID);
                if (calendarItem.IsAllDayEvent)
                {
                    activity.SetStart(from);
                    activity.SetEnd(to);
                    activity.SetTentative(false);
                }
                else
                {
                    activity.SetStart(calendarItem.Start.ToLocalTime() < from ? from : calendarItem.Start.ToLocalTime());
                    activity.SetEnd(calendarItem.End.ToLocalTime() < to ? calendarItem.End.ToLocalTime() : to);
                }

                activities.Add(activity);
            }

            return activities.ToArray();
        }
    }
}
