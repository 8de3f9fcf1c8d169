using Google.Apis.Calendar.v3.Data;
using System;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class CalendarEvent
    {
        // Internal Google Calendar event ID
        public string Id { get; set; }

        // Events start time
        public DateTime StartTime { get; set; }

        // Events end time
        public DateTime EndTime { get; set; }

        // Events summary
        public string Summary { get; set; }

        // Events description
        public string Description { get; set; }

        // Events location
        public string Location { get; set; }

        // Link to the event in Google Calendar
        public string HtmlLink { get; set; }

        // Is this event an all-day event?
        public bool IsAllDay { get; set; }

        public static CalendarEvent FromGoogleEvent(Event googleEvent)
        {
            return new CalendarEvent()
            {
                Id = googleEvent.Id,
                Summary = googleEvent.Summary,
                Description = googleEvent.Description,
                Location = googleEvent.Location,
                HtmlLink = googleEvent.HtmlLink,
                IsAllDay = googleEvent.Start.Date != null,

                StartTime = googleEvent.Start.DateTime?.ToLocalTime() ?? DateTime.Parse(googleEvent.Start.Date),
                EndTime = googleEvent.End.DateTime?.ToLocalTime() ?? DateTime.Parse(googleEvent.End.Date),
            };
        }
    }
}
