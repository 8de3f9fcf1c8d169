// Stand-in for the host client's use of the plug-ins: the commands of the example host, one a line.
using System.Globalization;
using System.Reflection;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HostStandIn;

public sealed class Commands
{
    private readonly PluginHost host;
    private readonly TextWriter output;

    public Commands(PluginHost host, TextWriter output)
    {
        this.host = host;
        this.output = output;
    }

    /// <summary>Runs one command line; an unknown or malformed one is answered, never thrown.</summary>
    public void Run(string line)
    {
        var parts = line.Trim().Split(' ', 2);
        var rest = parts.Length > 1 ? parts[1] : "";
        try
        {
            switch (parts[0])
            {
                case "plugins":
                    Plugins();
                    break;
                case "document":
                    Document(JsonConvert.DeserializeObject<ApplicationInfo>(rest));
                    break;
                case "status":
                    Status(JsonConvert.DeserializeObject<ActiveProcess>(rest));
                    break;
                case "dayview":
                case "search":
                    Timeline(parts[0], rest);
                    break;
                case "":
                    break;
                default:
                    output.WriteLine($"unknown command {parts[0]}: plugins, document, status, dayview, search");
                    break;
            }
        }
        catch (Exception ex) when (ex is JsonException or FormatException or IndexOutOfRangeException or KeyNotFoundException)
        {
            output.WriteLine($"bad command: {ex.Message}");
        }
    }

    private void Plugins()
    {
        foreach (var plugin in host.Registrations.GroupBy(r => r.Plugin))
        {
            output.WriteLine(plugin.Key);
            foreach (var registration in plugin)
                output.WriteLine($"  {registration.What}: {registration.Detail}");
        }
    }

    /// <summary>Asks the retrievers in call order; the first document found is the answer.</summary>
    private void Document(ApplicationInfo application)
    {
        var retrievers = host.GetAll<IDocumentRetreiver>()
            .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 10);
        foreach (var retriever in retrievers)
        {
            try
            {
                var document = retriever.GetDocument(application);
                if (document != null)
                {
                    output.WriteLine($"document from {retriever.GetType().Name}: {JsonConvert.SerializeObject(document)}");
                    return;
                }
            }
            catch (Exception ex)
            {
                output.WriteLine($"error from {retriever.GetType().Name}: {FirstLine(ex)}");
            }
        }
        output.WriteLine("no document");
    }

    private void Status(ActiveProcess process)
    {
        foreach (var provider in host.GetAll<IApplicationStatusProvider>())
        {
            try
            {
                var status = provider.GetApplicationStatus(process, IntPtr.Zero);
                output.WriteLine($"status from {provider.GetType().Name}: {(status?.ToString() ?? "none")}");
            }
            catch (Exception ex)
            {
                output.WriteLine($"error from {provider.GetType().Name}: {FirstLine(ex)}");
            }
        }
    }

    /// <summary>dayview|search type from to {properties}: a type is named by its registered name or the part
    /// after its last '/'; from and to are dates (yyyy-MM-dd), to exclusive for dayview, inclusive for search.</summary>
    private void Timeline(string command, string arguments)
    {
        var words = arguments.Split(' ', 4);
        var type = host.TimelineFactories.Keys.FirstOrDefault(k => k == words[0] || k.EndsWith("/" + words[0]))
                   ?? throw new KeyNotFoundException($"no timeline type {words[0]}");
        var from = DateTime.ParseExact(words[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
        var to = DateTime.ParseExact(words[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
        var timeline = host.CreateTimeline(type, type);
        if (words.Length > 3)
            foreach (var property in JObject.Parse(words[3]).Properties())
                timeline.Properties[property.Name] = property.Value is JValue value ? value.Value : property.Value;

        if (command == "search")
        {
            try
            {
                foreach (var activity in host.ActivityFetchers[type].Enumerate(timeline, from.ToDayNumber(), to.ToDayNumber(), "", false))
                    Print(activity);
            }
            catch (Exception ex)
            {
                output.WriteLine($"error: {FirstLine(ex)}");
            }
            return;
        }

        var done = new TaskCompletionSource<(Activity[] Activities, Exception Error)>();
        host.DayViewLoaders[type].BeginLoad(new Dictionary<Timeline, object> { [timeline] = null }, from, to,
            (results, error) => done.TrySetResult((results?.GetValueOrDefault(timeline)?.Activities, error)));
        var (activities, loadError) = done.Task.GetAwaiter().GetResult();
        if (loadError != null)
            output.WriteLine($"error: {FirstLine(loadError)}");
        foreach (var activity in activities ?? Array.Empty<Activity>())
            Print(activity);
    }

    private static string FirstLine(Exception error) => error.GetBaseException().Message.Split('\n')[0].TrimEnd();

    private void Print(Activity activity) =>
        output.WriteLine($"{activity.StartLocalTime:yyyy-MM-dd HH:mm} - {activity.EndLocalTime:yyyy-MM-dd HH:mm} {activity.DisplayName}" +
                         $" [{activity.Group?.Name}{(activity.Group == null ? "" : $" #{activity.Group.Color:X8}")}] {activity.TextData}".TrimEnd());
}
