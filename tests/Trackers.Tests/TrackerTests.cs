using Finkit.ManicTime.Shared.AppSettings;
using HostStandIn;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

// The five document trackers as the example host joins them. COM and UI Automation are not here.
public class TrackerTests
{
    private readonly PluginHost host = new(new GlobalAppSettings(Path.GetTempPath()));

    public TrackerTests() => host.LoadPlugins(new[]
    {
        typeof(Plugins.Acrobat.PluginRegistrator).Assembly, typeof(Plugins.AutoCAD.PluginRegistrator).Assembly,
        typeof(Plugins.AutoDeskInventor.PluginRegistrator).Assembly, typeof(Plugins.Visio.PluginRegistrator).Assembly,
        typeof(ManicTime.Client.Plugins.Yandex.PluginRegistrator).Assembly
    });

    private string Run(string line)
    {
        var output = new StringWriter();
        new Commands(host, output).Run(line);
        return output.ToString();
    }

    [Fact]
    public void PluginsListsTheRetrieversAndTheYandexStatusProvider()
    {
        var output = Run("plugins");
        foreach (var name in new[] { "AcrobatRetreiver", "AutoCADRetriever", "InventorRetriever", "VisioRetriever", "Yandex15UrlRetriever", "Yandex15ApplicationStatusProvider" })
            Assert.Contains(name, output);
    }

    [Theory]
    [InlineData("""{"ProcessName":"AcroRd32","FilePath":"C:\\A\\AcroRd32.exe","MainWindowTitle":"a.pdf - Adobe Acrobat Reader DC"}""", null)]
    [InlineData("""{"ProcessName":"acad","FilePath":"C:\\A\\acad.exe"}""", "error from AutoCADRetriever")]
    [InlineData("""{"ProcessName":"Inventor","FilePath":"C:\\A\\Inventor.exe"}""", "error from InventorRetriever")]
    [InlineData("""{"ProcessName":"browser","ProductName":"Yandex","ProductMajorVersion":14}""", null)]
    public void EachTrackerEndsInNoDocumentOrItsErrorAndTheHostGoesOn(string window, string error)
    {
        var lines = Run("document " + window).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal("no document", lines[^1]);
        if (error != null)
            Assert.Contains(lines, l => l.StartsWith(error));
        Assert.Contains(lines, l => l.StartsWith("error from VisioRetriever: String 9512"));
    }

    [Fact]
    public void CheckForProcessKeepsOtherWindowsAwayFromTheComCalls()
    {
        var output = Run("""document {"ProcessName":"notepad","FilePath":"C:\\W\\notepad.exe","MainWindowTitle":"a.txt - Notepad"}""");
        Assert.DoesNotContain("AutoCADRetriever", output);
        Assert.DoesNotContain("InventorRetriever", output);
    }

    [Fact]
    public void ARetrieverThatFailsDoesNotStopTheOthers()
    {
        host.RegisterInstance<IDocumentRetreiver>(new FoundRetriever());
        var output = Run("""document {"ProcessName":"visio","FilePath":"C:\\V\\visio.exe"}""");
        Assert.Contains("error from VisioRetriever", output);
        Assert.Contains("document from FoundRetriever", output);
    }

    [Theory]
    [InlineData("Yandex", "browser", 14, "status from Yandex15ApplicationStatusProvider: Background")]
    [InlineData("Yandex", "browser", 20, "status from Yandex15ApplicationStatusProvider: none")]
    [InlineData("Yandex", "yandex", 14, "status from Yandex15ApplicationStatusProvider: none")]
    [InlineData("Notepad", "browser", 14, "status from Yandex15ApplicationStatusProvider: none")]
    public void YandexAnswersOnlyForAYandexBrowserBelowVersion15(string product, string process, int version, string expected)
    {
        var output = Run($$"""status {"ProductName":"{{product}}","ProcessName":"{{process}}","ProductMajorVersion":{{version}}}""");
        Assert.Equal(expected, output.Trim());
    }

    private sealed class FoundRetriever : IDocumentRetreiver
    {
        public DocumentInfo GetDocument(ApplicationInfo application) => new() { Title = "found" };
    }
}
