using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    // One calendar of the user's calendar list, as the wizard shows it
    public class GoogleCalendarListItem
    {
        public bool IsSelected { get; set; }

        // Calendar title
        public string Display { get; set; }

        // Internal Google Calendar ID
        public string Value { get; set; }

        public string Description { get; set; }

        public SolidColorBrush SelectedColor { get; set; }
    }
}
