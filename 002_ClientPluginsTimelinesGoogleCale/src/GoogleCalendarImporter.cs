/*
 * Turns calendar events fetched through GoogleCalendarService into Activity objects, grouped by
 * calendar and fitted to a requested local time window. Each returned calendar becomes one Group
 * built through the caller's factory, and each of its events becomes an Activity pointing at that
 * group. Timed events are trimmed to the window. All-day events are kept only when they cover the
 * whole window, shifted by an offset, and then fill it as inactive activities.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarImporter
{
    private readonly GoogleCalendarService _googleCalendarService;
    private readonly GlobalAppSettings _globalAppSettings;

    public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
    {
        _googleCalendarService = googleCalendarService;
        _globalAppSettings = globalAppSettings;
    }

    /// <summary>
    /// Blocks on the service task's Result, so it runs synchronously and a failed fetch surfaces as
    /// an AggregateException; the day-view loader calls it from a background task.
    /// </summary>
    public Activity[]
        GetEvents(
            string timelineKey,
            Func<Group> createGroup,
            Func<Activity> createActivity,
            string[] calendarIds,
            DateTime from,
            DateTime to)
    {
        return _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result
            .SelectMany(calendarGroup =>
            {
                Group group = createGroup();
                // Key and GroupKey both take the calendar id, so all events of one calendar share
                // this single group.
                group.Key = calendarGroup.Id;
                group.GroupKey = group.Key;
                group.Color = calendarGroup.Color;
                group.DisplayName = calendarGroup.Title;
                // Read once per calendar; subtracted from both window bounds when testing all-day
                // events.
                TimeSpan offset = _globalAppSettings.GetStubHelper(null, false).Value;

                // Example with zero offset: window D 00:00 to D+1 00:00 and an all-day event dated
                // D to D+1 give D <= D and D+1 >= D+1, so it is kept; a window reaching past D+1
                // drops it.
                return calendarGroup.CalendarEvents
                    .Where(calendarEvent => !calendarEvent.IsAllDay
                        || (calendarEvent.StartTime.Date <= from - offset && calendarEvent.EndTime.Date >= to - offset))
                    .Select(calendarEvent =>
                    {
                        Activity activity = createActivity();
                        activity.DisplayName = calendarEvent.Summary;
                        // The location is wrapped in two string-table entries and appended only
                        // when it is non-empty; a null description concatenates as empty.
                        activity.TextData = calendarEvent.Description
                            + (!string.IsNullOrEmpty(calendarEvent.Location)
                                ? StringTable.GetString(12530) + calendarEvent.Location + StringTable.GetString(12725)
                                : "");
                        activity.Group = group;
                        activity.Url = calendarEvent.HtmlLink;
                        if (calendarEvent.IsAllDay)
                        {
                            // The kept all-day event spans exactly the window and is marked
                            // inactive.
                            activity.StartLocalTime = from;
                            activity.EndLocalTime = to;
                            activity.IsActive = false;
                        }
                        else
                        {
                            // Clamps to the window: an event from 09:00 to 11:00 in a 10:00–18:00
                            // window becomes 10:00–11:00.
                            activity.StartLocalTime = from > calendarEvent.StartTime ? from : calendarEvent.StartTime;
                            activity.EndLocalTime = to < calendarEvent.EndTime ? to : calendarEvent.EndTime;
                        }
                        return activity;
                    });
            })
            .ToArray();
    }
}
