/*
 * Loads the Exchange calendar plugin assembly into PluginHost and checks it through the text that
 * Commands prints: what it registers, the error a day view returns for given timeline JSON, and
 * how the importer's private CreateActivities turns Office 365 items into activities. That method
 * is reached by reflection with fixed parameter types. Settings live in the system temp folder.
 */
using System.Reflection;
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using HostStandIn;

// The Exchange / Office 365 calendar part as the example host joins it. Microsoft sign-in is not here, and the
// Office 365 path stops at a hidden value.
public class ExchangeCalendarTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a freshly loaded host.
    /// </summary>
    private readonly PluginHost host = new(new GlobalAppSettings(Path.GetTempPath()));

    public ExchangeCalendarTests() => host.LoadPlugins(new[] { typeof(ExchangeCalendarLoaderPlugin).Assembly });

    private string Run(string line)
    {
        var output = new StringWriter();
        new Commands(host, output).Run(line);
        return output.ToString();
    }

    [Fact]
    public void PluginsListsTheSourceTypeWizardDayViewLoaderAndFetcher()
    {
        var output = Run("plugins");
        foreach (var registration in new[] { "source type: ExchangeCalendar", "wizard: ExchangeCalendar",
                     "day-view loader: ExchangeCalendar: ClientPlugins.Timelines.ExchangeCalendar.ExchangeCalendarDayViewLoader",
                     "activity fetcher: ExchangeCalendar: ClientPlugins.Timelines.ExchangeCalendar.ExchangeCalendarActivityFetcher" })
            Assert.Contains(registration, output);
    }

    /// <summary>
    /// A Username alone, with no password and no token, reaches the importer, whose error text
    /// comes back after "error: ".
    /// </summary>
    [Fact]
    public void ATimelineWithNeitherCredentialsNorTokenHandsTheImportersErrorBack() =>
        Assert.Equal("error: " + Constants.Language.This_shouldnt_happen + Environment.NewLine,
            Run("""dayview ExchangeCalendar 2026-12-18 2026-12-19 {"Username":"alice"}"""));

    [Fact]
    public void TheOffice365PathLoadsTheTimelinesCredentialsIntoTheSharedOnesThenStopsAtTheHiddenMargin()
    {
        // The timeline JSON carries the access token, its expiry and a token cache as a byte
        // array.
        var output = Run("""dayview ExchangeCalendar 2026-12-18 2026-12-19 {"AccessToken":"token-1","ValidUntilUtc":"2030-01-02T03:04:05+00:00","SerializedTokenCache":[7,8]}""");
        Assert.StartsWith("error: Number 0 is kept in a hidden table", output);
        // Even though the command fails, the host's shared Office365Credentials now holds all
        // three values from the timeline.
        var shared = host.GetInstance<Office365Credentials>();
        Assert.Equal("token-1", shared.AccessToken);
        Assert.Equal(new DateTimeOffset(2030, 1, 2, 3, 4, 5, TimeSpan.Zero), shared.ValidUntilUtc);
        Assert.Equal(new byte[] { 7, 8 }, shared.SerializedTokenCache);
    }

    [Fact]
    public void Office365ItemsKeepTheDaysAllDayItemsClipTimedOnesAndListParticipants()
    {
        DateTime from = new(2026, 12, 18), to = from.AddDays(1);
        // Timed items get a location and all-day items none, so the brackets show up only on timed
        // activities.
        Office365CalendarItem Item(string id, DateTime start, DateTime end, bool allDay, params string[] attendees) => new()
        {
            Id = id, Title = id, IsAllDay = allDay, Attendees = attendees.ToList(), Location = { DisplayName = allDay ? null : "Room 4" },
            Start = new() { DateTime = start }, End = new() { DateTime = end }
        };
        var items = new[]
        {
            Item("yesterday", from.AddDays(-1), from, true), Item("today", from, to, true),
            Item("late", to.AddHours(-1).ToUniversalTime(), to.AddHours(1).ToUniversalTime(), false),
            Item("review", from.AddHours(10).ToUniversalTime(), from.AddHours(11).ToUniversalTime(), false, "Ana Novak", "Ben Ortiz")
        };
        // The overload is picked by its exact parameter types; if the signature changes, GetMethod
        // returns null and Invoke throws.
        var process = typeof(ExchangeCalendarImporter).GetMethod("CreateActivities", BindingFlags.NonPublic | BindingFlags.Static,
            new[] { typeof(Func<Activity>), typeof(Func<Group>), typeof(Office365CalendarItem[]), typeof(DateTime), typeof(DateTime), typeof(TimeSpan) });
        var activities = (Activity[])process.Invoke(null,
            new object[] { (Func<Activity>)(() => new Activity()), (Func<Group>)(() => new Group()), items, from, to, TimeSpan.Zero });

        // Traced: the all-day item ending where the range starts is dropped, the all-day item for
        // the day is kept whole, the item running an hour past the end is clipped at the range
        // end, and attendees become a Participants line after the location.
        Assert.Equal(new[]
        {
            "today 18 00:00 - 19 00:00 Exchange today", "late 18 23:00 - 19 00:00 Exchange late [Room 4]",
            "review 18 10:00 - 18 11:00 Exchange review [Room 4]\r\nParticipants: Ana Novak, Ben Ortiz"
        }, activities.Select(a => $"{a.DisplayName} {a.StartLocalTime:dd HH:mm} - {a.EndLocalTime:dd HH:mm} {a.Group.Name} {a.TextData}"));
    }
}
