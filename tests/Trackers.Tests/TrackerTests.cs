using Finkit.ManicTime.Shared.AppSettings;
using HostStandIn;

public class TrackerTests
{
    [Fact]
    public void Smoke()
    {
        var host = new PluginHost(new GlobalAppSettings(Path.GetTempPath()));
        host.LoadPlugins(new[] { typeof(Plugins.Acrobat.PluginRegistrator).Assembly });
        var output = new StringWriter();
        new Commands(host, output).Run("plugins");
        Assert.Contains("AcrobatRetreiver", output.ToString());
    }
}
