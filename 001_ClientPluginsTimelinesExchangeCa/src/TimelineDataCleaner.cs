using System.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>Keeps text a timeline stores to one line of printable characters.</summary>
    public static class TimelineDataCleaner
    {
        public static string RemoveInvalidCharacters(string text) =>
            text == null ? null : new string(text.Where(c => !char.IsControl(c)).ToArray());
    }
}
