// Stand-in for the Google Calendar API (v3) on 127.0.0.1: serves the colours, the calendar list and a calendar's
// events (timeMin, timeMax, singleEvents) from a JSON file {"colors": {colors answer}, "calendars": [calendar list
// entries, each with its "events"]}. Usage: GoogleCalendarServer <data.json> <port>
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GoogleCalendarServer;

public static class Server
{
    public static void Main(string[] args)
    {
        using var listener = Start(args[0], int.Parse(args[1]));
        Console.WriteLine($"serving {args[0]} at http://127.0.0.1:{args[1]}/calendar/v3/");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Serves the file in the background until the listener is closed.</summary>
    public static HttpListener Start(string dataFile, int port)
    {
        var data = JsonNode.Parse(File.ReadAllText(dataFile));
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
                Answer(await listener.GetContextAsync(), data);
        });
        return listener;
    }

    private static void Answer(HttpListenerContext context, JsonNode data)
    {
        var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
        var query = context.Request.QueryString;
        var calendars = data["calendars"].AsArray();
        JsonNode body = null;
        if (path.EndsWith("/colors"))
            body = data["colors"].DeepClone();
        else if (path.EndsWith("/users/me/calendarList"))
            body = Items(calendars.Select(c =>
            {
                var entry = c.DeepClone().AsObject();
                entry.Remove("events");
                return entry;
            }));
        else if (Regex.Match(path, "/calendars/(.+)/events$") is { Success: true } match
                 && calendars.FirstOrDefault(c => (string)c["id"] == match.Groups[1].Value) is { } calendar)
        {
            var min = query["timeMin"] is { } from ? DateTimeOffset.Parse(from, CultureInfo.InvariantCulture) : DateTimeOffset.MinValue;
            var max = query["timeMax"] is { } to ? DateTimeOffset.Parse(to, CultureInfo.InvariantCulture) : DateTimeOffset.MaxValue;
            // singleEvents=true: recurring events as their instances; else the recurring events themselves.
            var single = query["singleEvents"] == "true";
            body = Items(calendar["events"].AsArray().Where(e => Time(e["end"]) > min && Time(e["start"]) < max
                && (single ? e["recurrence"] == null : e["recurringEventId"] == null)).Select(e => e.DeepClone()));
        }

        context.Response.StatusCode = body == null ? 404 : 200;
        body ??= JsonNode.Parse("""{"error":{"code":404,"message":"Not Found"}}""");
        var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
        context.Response.ContentType = "application/json; charset=UTF-8";
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    private static JsonObject Items(IEnumerable<JsonNode> items) => new() { ["items"] = new JsonArray(items.ToArray()) };

    // An all-day event's date is midnight here.
    private static DateTimeOffset Time(JsonNode time) =>
        DateTimeOffset.Parse((string)(time["dateTime"] ?? time["date"]), CultureInfo.InvariantCulture);
}
