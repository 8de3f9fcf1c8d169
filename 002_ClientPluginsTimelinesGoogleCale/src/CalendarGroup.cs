namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class CalendarGroup
    {
        // Internal Google Calendar ID
        public string Id { get; set; }

        // Calendar title
        public string Title { get; set; }

        // Calendar color
        public int Color { get; set; }

        // List of events in the calendar
        public CalendarEvent[] CalendarEvents { get; set; }
    }
}
