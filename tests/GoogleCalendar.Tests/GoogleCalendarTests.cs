/*
 * Runs the calendar part inside a PluginHost against a local HTTP server that serves the
 * calendars.json data, and checks the text lines that Commands prints. The constructor builds
 * everything for one test. It rewrites the data's offsets, binds the server to a free port, points
 * GOOGLE_CALENDAR_API_BASE at it and writes a stored token for user "me". Only then does it build
 * the host and load the plugin, so the variable and files already exist when the part starts.
 * Dispose closes the server and deletes the temporary directory.
 */
using System.Net;
using System.Net.Sockets;
using ClientPlugins.Timelines.GoogleCalendar;
using Finkit.ManicTime.Shared.AppSettings;
using HostStandIn;

// The calendar part as the host joins it, against the API stand-in; a stored token stands in for the sign-in.
public class GoogleCalendarTests : IDisposable
{
    /// <summary>
    /// UserKey "me" matches the "-me" suffix of the token file written in the constructor, and
    /// CalendarsToShow names two calendars, work and home, in that order.
    /// </summary>
    private const string Both = """{"UserKey":"me","CalendarsToShow":["work","home"]}""";
    private readonly string dir = Directory.CreateTempSubdirectory().FullName;
    private readonly HttpListener server;
    private readonly PluginHost host;

    public GoogleCalendarTests()
    {
        // The data's times are local times on this machine, whatever its zone.
        var data = Path.Combine(dir, "calendars.json");
        // The offset is taken for 2026-12-18, the test day, so daylight-saving changes elsewhere
        // in the year don't shift it. For example, on a machine at UTC+01:00, "09:00+00:00"
        // becomes "09:00+01:00" and prints as 09:00 local.
        File.WriteAllText(data, File.ReadAllText("calendars.json").Replace("+00:00", new DateTimeOffset(new DateTime(2026, 12, 18)).ToString("zzz")));
        // Port 0 makes the OS pick a free port, which is read and released so the server can bind
        // it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = GoogleCalendarServer.Server.Start(data, port);
        // The variable is set before the host is built and holds the server's /calendar/v3/ base
        // on that port.
        Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_API_BASE", $"http://127.0.0.1:{port}/calendar/v3/");

        // Far from expiring, so no call goes to the token endpoint.
        Directory.CreateDirectory(Path.Combine(dir, "GoogleCalendar"));
        // expires_in is 3153600000 seconds, which is 36500 days. The file name ends in the UserKey
        // "me".
        File.WriteAllText(Path.Combine(dir, "GoogleCalendar", "Google.Apis.Auth.OAuth2.Responses.TokenResponse-me"),
            """{"access_token":"a","token_type":"Bearer","expires_in":3153600000,"refresh_token":"r","IssuedUtc":"2026-01-01T00:00:00Z"}""");
        host = new PluginHost(new GlobalAppSettings(dir));
        host.LoadPlugins(new[] { typeof(GoogleCalendarLoaderPlugin).Assembly });
    }

    public void Dispose()
    {
        server.Close();
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Each call uses a fresh Commands and StringWriter, so no output carries over. Empty entries
    /// are dropped, so the trailing newline adds no line.
    /// </summary>
    private string[] Run(string line)
    {
        var output = new StringWriter();
        new Commands(host, output).Run(line);
        return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// A line starts with "yyyy-MM-dd HH:mm - yyyy-MM-dd HH:mm ", which is 16 + 3 + 16 + 1 = 36
    /// characters. The title runs from there up to " [". For example, "…10:00 Standup [Work
    /// #FFAC725E]" gives "Standup".
    /// </summary>
    private string[] Titles(string line) => Run(line).Select(l => l.Substring(36, l.IndexOf(" [") - 36)).ToArray();

    [Fact]
    public void PluginsShowsWhatThePartRegisters()
    {
        var output = string.Join("\n", Run("plugins"));
        // Each kind of registration must appear, indented two spaces, under the part's
        // TimelineTypeName.
        foreach (var what in new[] { "source type", "timeline type", "timeline factory", "entity factory", "day-view loader", "wizard", "activity fetcher" })
            Assert.Contains($"  {what}: {GoogleCalendarLoaderPlugin.TimelineTypeName}", output);
    }

    [Fact]
    public void DayViewShowsTheChosenCalendarsEventsClippedToTheDayInTheirCalendarsGroupAndColour()
    {
        // The all-day Holiday fills the day from 00:00 to 00:00. Late call is cut at midnight, and
        // each event keeps its calendar's group and colour.
        Assert.Equal(new[]
        {
            "2026-12-18 09:00 - 2026-12-18 10:00 Standup [Work #FFAC725E]",
            "2026-12-18 00:00 - 2026-12-19 00:00 Holiday [Work #FFAC725E]",
            "2026-12-18 23:00 - 2026-12-19 00:00 Late call [Home #FFD06B64]"
        }, Run("dayview GoogleCalendar 2026-12-18 2026-12-19 " + Both));
    }

    [Fact]
    public void SearchGoesDayByDayNewestFirstClippingEachDay()
    {
        // Late call crosses midnight, so the search shows it twice: its 00:00–01:00 piece on the
        // 19th, then its 23:00–00:00 piece on the 18th.
        Assert.Equal(new[]
        {
            "2026-12-19 00:00 - 2026-12-19 01:00 Late call [Home #FFD06B64]",
            "2026-12-18 23:00 - 2026-12-19 00:00 Late call [Home #FFD06B64]",
            "2026-12-18 09:00 - 2026-12-18 10:00 Standup [Work #FFAC725E]",
            "2026-12-18 00:00 - 2026-12-19 00:00 Holiday [Work #FFAC725E]",
            "2026-12-17 10:00 - 2026-12-17 11:00 Dentist [Home #FFD06B64]"
        }, Run("search GoogleCalendar 2026-12-17 2026-12-19 " + Both));
    }

    [Fact]
    public void AnAllDayEventShowsOnlyWhenItCoversTheWholeRange()
    {
        // Over the two days 18–20, Holiday covers only the 18th and is left out.
        Assert.Equal(new[] { "Standup", "Late call" }, Titles("dayview GoogleCalendar 2026-12-18 2026-12-20 " + Both));
    }

    [Theory]
    [InlineData("""{"UserKey":"me","CalendarsToShow":["home","gone"]}""", "Late call")]
    [InlineData("""{"UserKey":"me"}""", "Standup,Holiday,Late call")]
    public void OnlyTheChosenCalendarsThatTheListHasAreRead(string timeline, string titles)
    {
        // "gone" is not in the calendar list and is skipped. Leaving out CalendarsToShow reads
        // every calendar.
        Assert.Equal(titles.Split(','), Titles("dayview GoogleCalendar 2026-12-18 2026-12-19 " + timeline));
    }

    [Fact]
    public void ADayWithAnEventThatHasALocationStopsAtTheHiddenStrings()
    {
        // The 21st holds the event with a location. The whole command ends in one error line.
        Assert.StartsWith("error: String 12530 is kept in a hidden table", Run("dayview GoogleCalendar 2026-12-21 2026-12-22 " + Both).Single());
    }

    [Fact]
    public void WithTheServerStoppedTheErrorIsHandedBackAndTheHostGoesOn()
    {
        // Stopping the server makes both commands print a single error line each, and the host
        // still runs the second command.
        server.Close();
        Assert.StartsWith("error: ", Run("dayview GoogleCalendar 2026-12-18 2026-12-19 " + Both).Single());
        Assert.StartsWith("error: ", Run("search GoogleCalendar 2026-12-18 2026-12-18 " + Both).Single());
    }
}
