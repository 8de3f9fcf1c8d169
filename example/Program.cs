// The example host: loads the parts, then runs one command a line from standard input (see README).
using System.Reflection;
using Finkit.ManicTime.Shared.AppSettings;
using HostStandIn;

// The data directory is the first argument, else HOST_DATA_DIR, else host-data under the temp
// folder, and it is created if missing.
var dataDirectory = args.Length > 0 ? args[0]
    : Environment.GetEnvironmentVariable("HOST_DATA_DIR") ?? Path.Combine(Path.GetTempPath(), "host-data");
Directory.CreateDirectory(dataDirectory);

string[] parts =
{
    "ClientPlugins.Timelines.ExchangeCalendar", "ClientPlugins.Timelines.GoogleCalendar", "ClientPlugins.Timelines.OutlookCalendar",
    "Plugins.Acrobat", "Plugins.AutoCAD", "Plugins.CustomTitle", "Plugins.AutoDeskInventor", "Plugins.Socket", "Plugins.Visio",
    "Plugins.Yandex"
};

var host = new PluginHost(new GlobalAppSettings(dataDirectory));
var assemblies = new List<Assembly>();
foreach (var name in parts)
{
    // A part whose assembly can't be found is reported and skipped so the host starts with the
    // others; any other load error stops the program.
    try
    {
        assemblies.Add(Assembly.Load(name));
    }
    catch (FileNotFoundException)
    {
        Console.Error.WriteLine($"[error] part {name} not found");
    }
}
host.LoadPlugins(assemblies);
var commands = new Commands(host, Console.Out);
Console.Error.WriteLine($"[info] data directory {dataDirectory}; {host.Plugins.Count} plug-ins loaded");

string line;
// Commands are read one line at a time until standard input ends.
while ((line = Console.ReadLine()) != null)
    commands.Run(line);
