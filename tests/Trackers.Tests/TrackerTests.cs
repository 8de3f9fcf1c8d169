/*
 * Loads five document-tracking plugin assemblies into one PluginHost and queries them with window
 * descriptions through Commands. Run sends Console.Out into the same writer as the host's answer,
 * so lines that a retriever prints itself, such as stack traces, show up among the result lines.
 * Without COM or UI Automation, a document query ends in "no document" after any retriever errors.
 */
using Finkit.ManicTime.Shared.AppSettings;
using HostStandIn;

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

    // What a retriever writes to the console goes where the host's answer goes, as in the example host.
    private string Run(string line)
    {
        var output = new StringWriter();
        var console = Console.Out;
        // Console.Out is process-wide. The finally block puts it back even when Run throws.
        Console.SetOut(output);
        try
        {
            new Commands(host, output).Run(line);
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    [Fact]
    public void PluginsListsTheRetrieversAndTheYandexStatusProvider()
    {
        var output = Run("plugins");
        // Five retrievers and one status provider must be listed.
        foreach (var name in new[] { "AcrobatRetreiver", "AutoCADRetriever", "InventorRetriever", "VisioRetriever", "Yandex15UrlRetriever", "Yandex15ApplicationStatusProvider" })
            Assert.Contains(name, output);
    }

    [Theory]
    [InlineData("""{"ProcessName":"AcroRd32","FilePath":"C:\\A\\AcroRd32.exe","MainWindowTitle":"a.pdf - Adobe Acrobat Reader DC"}""", "   at Plugins.Acrobat.AcrobatRetreiver.GetAcrobatDocument()")]
    [InlineData("""{"ProcessName":"acad","FilePath":"C:\\A\\acad.exe"}""", "error from AutoCADRetriever")]
    [InlineData("""{"ProcessName":"Inventor","FilePath":"C:\\A\\Inventor.exe"}""", "error from InventorRetriever")]
    public void EachTrackerEndsInNoDocumentOrItsErrorAndTheHostGoesOn(string window, string error)
    {
        var lines = Run("document " + window).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        // Whatever the window, the last line is "no document" and the error lines come before it.
        Assert.Equal("no document", lines[^1]);
        Assert.Contains(lines, l => l.StartsWith(error));
        // The Visio retriever reports its error for every window in these cases.
        Assert.Contains(lines, l => l.StartsWith("error from VisioRetriever: String 9512"));
    }

    [Fact]
    public void AcrobatAsksAgainForTheNextTitleAfterAFailedLookup()
    {
        // "{0}" is replaced with Replace, not string.Format, so the JSON braces stay as they are.
        const string window = """{"ProcessName":"AcroRd32","FilePath":"C:\\A\\AcroRd32.exe","MainWindowTitle":"{0}.pdf - Adobe Acrobat Reader DC"}""";
        const string lookup = "at Plugins.Acrobat.AcrobatRetreiver.GetAcrobatDocument()";
        Assert.Contains(lookup, Run("document " + window.Replace("{0}", "a")));
        // The same title asked again right after a failure is not looked up a second time.
        Assert.DoesNotContain(lookup, Run("document " + window.Replace("{0}", "a")));
        // A different title, "b", triggers the lookup again.
        Assert.Contains(lookup, Run("document " + window.Replace("{0}", "b")));
    }

    [Fact]
    public void CheckForProcessKeepsOtherWindowsAwayFromTheComCalls()
    {
        // A notepad window reaches neither retriever, so their process check comes before any COM
        // call.
        var output = Run("""document {"ProcessName":"notepad","FilePath":"C:\\W\\notepad.exe","MainWindowTitle":"a.txt - Notepad"}""");
        Assert.DoesNotContain("AutoCADRetriever", output);
        Assert.DoesNotContain("InventorRetriever", output);
    }

    [Theory]
    [InlineData("\"Yandex\"", "browser", 15, "status from Yandex15ApplicationStatusProvider: Background")]
    [InlineData("\"Yandex\"", "browser", 14, "status from Yandex15ApplicationStatusProvider: none")]
    [InlineData("\"Yandex\"", "yandex", 20, "status from Yandex15ApplicationStatusProvider: none")]
    [InlineData("\"Notepad\"", "browser", 20, "status from Yandex15ApplicationStatusProvider: none")]
    [InlineData("null", "browser", 20, "status from Yandex15ApplicationStatusProvider: none")]
    public void YandexAnswersOnlyForAYandexBrowserFromVersion15(string product, string process, int version, string expected)
    {
        // In the $$ raw string, {{…}} interpolates and single braces are literal. product is a
        // quoted JSON string or the literal null. Only product "Yandex", process "browser" and
        // major version 15 or higher give a status; 14, another process name or another product
        // give none.
        var output = Run($$"""status {"ProductName":{{product}},"ProcessName":"{{process}}","ProductMajorVersion":{{version}}}""");
        Assert.Equal(expected, output.Trim());
    }
}
