using System;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public partial class GoogleCalendarActivityFetcher
    {
        // The start of a calendar day (the host's day numbers) at the given UTC offset, as local time
        private static DateTime DayStartToLocalTime(int day, TimeSpan utcOffset)
        {
            return new DateTimeOffset(DateOnly.FromDayNumber(day).ToDateTime(TimeOnly.MinValue), utcOffset).LocalDateTime;
        }
    }
}
