/*
 * Drives the calendar plugin's legacy Exchange path against a local ExchangeService over HTTPS.
 * The constructor writes the items to a temp file, starts the service with the certificate and key
 * named by environment variables, and sets EXCHANGE_SERVICE_URL to the service's port before
 * loading the plugin. Each command gets a JSON timeline with user name and password, and its
 * output comes back as trimmed, non-empty lines. Dispose stops the service and deletes the items
 * file.
 */
using System.Security.Cryptography.X509Certificates;
using ClientPlugins.Timelines.ExchangeCalendar;
using ExchangeServiceStub;
using Finkit.ManicTime.Shared.AppSettings;
using HostStandIn;

// The legacy Exchange service path against the stand-in service over HTTPS on 127.0.0.1. The run trusts the
// stand-in's throw-away certificate through SSL_CERT_FILE; EXCHANGE_STUB_KEY names its key (see README).
public class LegacyExchangeTests : IDisposable
{
    /// <summary>
    /// Four items: one crossing midnight into the viewed day, one all-day, one timed with location
    /// and attendees, and one days outside every searched range.
    /// </summary>
    private const string Items = """
        [ { "UID": "night", "Subject": "Night shift", "Location": "", "Start": "2026-12-17T23:00:00", "End": "2026-12-18T01:00:00", "IsAllDayEvent": false },
          { "UID": "holiday", "Subject": "Office closed", "Location": "", "Start": "2026-12-18T00:00:00", "End": "2026-12-19T00:00:00", "IsAllDayEvent": true },
          { "UID": "review", "Subject": "Design review", "Location": "Room 4", "Start": "2026-12-18T10:00:00", "End": "2026-12-18T11:00:00",
            "IsAllDayEvent": false, "RequiredAttendees": [ "Ana Novak", "Ben Ortiz" ] },
          { "UID": "dentist", "Subject": "Dentist", "Location": "", "Start": "2026-12-21T09:00:00", "End": "2026-12-21T09:30:00", "IsAllDayEvent": false } ]
        """;

    private readonly PluginHost host = new(new GlobalAppSettings(Path.GetTempPath()));
    private readonly string itemsFile = Path.GetTempFileName();
    private readonly ExchangeService service;

    public LegacyExchangeTests()
    {
        string certificate = Environment.GetEnvironmentVariable("SSL_CERT_FILE"), key = Environment.GetEnvironmentVariable("EXCHANGE_STUB_KEY");
        // Fails at once with a pointer to the README instead of a later connection error.
        Assert.True(certificate != null && key != null, "SSL_CERT_FILE and EXCHANGE_STUB_KEY must name the stand-in's certificate and key (README)");
        File.WriteAllText(itemsFile, Items);
        // Port 0 lets the service pick its port, read back through service.Port. The last two
        // arguments are the only credentials it accepts.
        service = new ExchangeService(0, X509Certificate2.CreateFromPemFile(certificate, key), itemsFile, "alice", "secret");
        // Set before any command runs, so the plugin's calls reach this service.
        Environment.SetEnvironmentVariable("EXCHANGE_SERVICE_URL", $"https://127.0.0.1:{service.Port}/eServices/ExchangeServicePortType");
        host.LoadPlugins(new[] { typeof(ExchangeCalendarLoaderPlugin).Assembly });
    }

    public void Dispose()
    {
        service.Dispose();
        File.Delete(itemsFile);
    }

    private string[] Run(string command, string password, string username = "alice")
    {
        var output = new StringWriter();
        // The $$ raw string keeps the JSON braces literal while {{ }} inserts the values.
        new Commands(host, output).Run(command + $$""" {"Username":"{{username}}","Password":"{{password}}"}""");
        // Splitting on '\n' with TrimEntries also strips the '\r' of CRLF, and the participants
        // text becomes a line of its own.
        return output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    [Fact]
    public void DayViewTurnsTheItemsOfTheRangeIntoActivities() =>
        Assert.Equal(new[]
        {
            "2026-12-18 00:00 - 2026-12-18 01:00 Night shift [Exchange #FF0072C6] night",
            "2026-12-18 00:00 - 2026-12-19 00:00 Office closed [Exchange #FF0072C6] holiday",
            "2026-12-18 10:00 - 2026-12-18 11:00 Design review [Exchange #FF0072C6] review [Room 4]", "Participants: Ana Novak, Ben Ortiz"
        }, Run("dayview ExchangeCalendar 2026-12-18 2026-12-19", "secret"));

    [Fact]
    public void SearchGoesDayByDayNewestFirst()
    {
        var lines = Run("search ExchangeCalendar 2026-12-17 2026-12-18", "secret");
        // Five lines: the later day gives the clipped night shift, the all-day item, and the
        // review with its participants line; the earlier day gives the night shift clipped at
        // midnight.
        Assert.Equal(5, lines.Length);
        Assert.StartsWith("2026-12-18 10:00 - 2026-12-18 11:00 Design review", lines[0]);
        Assert.StartsWith("2026-12-17 23:00 - 2026-12-18 00:00 Night shift", lines[^1]);
    }

    [Fact]
    public void AWrongPasswordHandsTheServicesFaultBack() =>
        Assert.Equal(new[] { "error: The user name or password is incorrect." }, Run("dayview ExchangeCalendar 2026-12-18 2026-12-19", "wrong"));

    [Fact]
    public void AnEmptyUserNameHandsTheCallsOwnErrorBack() =>
        Assert.Equal(new[] { "error: The username cannot be empty. (Parameter 'userName')" }, Run("dayview ExchangeCalendar 2026-12-18 2026-12-19", "", ""));
}
