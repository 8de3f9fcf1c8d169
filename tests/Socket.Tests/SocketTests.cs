/*
 * Loading the socket plugin starts a WebSocket server with static document caches. The class
 * therefore shares one host, built in the static constructor, and each test uses its own process
 * names and ids so that cached entries from other tests don't match. The static constructor
 * briefly captures Console.Error to read the port from the "listening on port N" line. Send posts
 * a message as the browser side would and polls the caches until the server has stored it. Then
 * Run queries the host through Commands.
 */
using System.Text.RegularExpressions;
using Finkit.ManicTime.Shared.AppSettings;
using HostStandIn;
using Newtonsoft.Json;
using Plugins.Socket;
using WebSocketSharp;

// The server and its caches are static and listen on a real port: one host for the class, each test with its own keys.
public class SocketTests
{
    private static readonly PluginHost Host;
    private static readonly string Address;

    static SocketTests()
    {
        // Standard error is restored right after loading, so only the start-up output is captured.
        var log = new StringWriter();
        var error = Console.Error;
        Console.SetError(log);
        Host = new PluginHost(new GlobalAppSettings(Path.GetTempPath()));
        Host.LoadPlugins(new[] { typeof(PluginRegistrator).Assembly });
        Console.SetError(error);
        Address = $"ws://127.0.0.1:{Regex.Match(log.ToString(), @"listening on port (\d+)").Groups[1].Value}/Document";
    }

    // Sends the message as the browser extension does, again until the server has handed it on: the package's
    // server drops one that comes before it has opened the session (see stubs/BrowserExtension).
    private static void Send(object message)
    {
        var json = JsonConvert.SerializeObject(message);
        // Round-tripping through BrowserMessage shows the ProcessId and ProcessName as the server
        // reads them, which picks the cache to watch.
        var sent = JsonConvert.DeserializeObject<BrowserMessage>(json);
        // At most five connections, each followed by up to 1000 ms of waiting, before the test
        // fails.
        for (var attempt = 0; attempt < 5; attempt++)
        {
            using var socket = new WebSocket(Address) { WaitTime = TimeSpan.FromSeconds(1) };
            socket.Connect();
            socket.Send(json);
            // A message without a ProcessId is cached by name, and one with an id is cached by id.
            if (SpinWait.SpinUntil(() => (sent.ProcessId is null
                    ? DocumentSocketServer.DocumentCacheByProcessName[sent.ProcessName]
                    : DocumentSocketServer.DocumentCacheById[sent.ProcessId]) != null, 1000))
                return;
        }
        Assert.Fail("the server did not take the message");
    }

    private static string Run(string line)
    {
        var output = new StringWriter();
        new Commands(Host, output).Run(line);
        return output.ToString();
    }

    [Fact]
    public void Document_ComesFromTheBrowserMessage_ThroughTheNameMap()
    {
        // The message arrives as "brave" but is looked up as "browser", so the name map joins the
        // two. A "domain" document is named by the URL's host.
        Send(new { ProcessName = "brave", ProcessId = (int?)null, Url = "https://example.org/a/b", Title = "A", DocumentType = "domain" });

        Assert.Equal("document from SocketDocumentRetreiver: {\"DocumentName\":\"example.org\",\"Document\":\"https://example.org/a/b\"," +
                     "\"DocumentType\":\"domain\",\"DocumentGroup\":null,\"Url\":null}", Run("document {\"ProcessName\":\"browser\"}").Trim());
    }

    [Fact]
    public void Status_IsInactiveForAPrivateWindow_ActiveOtherwise()
    {
        Send(new { ProcessName = "private-browser", Url = "https://example.org", IsPrivate = true });
        // Only the id is sent, so this entry lives in the id cache.
        Send(new { ProcessId = 5101, Url = "https://example.org", IsPrivate = false });

        Assert.Equal("status from SocketStatusProvider: Inactive", Run("status {\"ProcessName\":\"private-browser\"}").Trim());
        // The id 5101 lookup wins over the private entry cached under the same name.
        Assert.Equal("status from SocketStatusProvider: Active", Run("status {\"ProcessName\":\"private-browser\",\"ProcessId\":5101}").Trim());
        // A process with no cached entry counts as Active.
        Assert.Equal("status from SocketStatusProvider: Active", Run("status {\"ProcessName\":\"unknown\"}").Trim());
    }

    [Fact]
    public void Lookup_ByIdComesBeforeByName_NameWhenTheIdIsUnknown()
    {
        Send(new { ProcessName = "lookup-browser", Title = "by name", Url = "https://example.org/name" });
        Send(new { ProcessId = 5201, Title = "by id", Url = "https://example.org/id" });

        Assert.Contains("\"DocumentName\":\"by id\"", Run("document {\"ProcessName\":\"lookup-browser\",\"ProcessId\":5201}"));
        // The id 5202 is unknown, so the lookup falls back to the name.
        Assert.Contains("\"DocumentName\":\"by name\"", Run("document {\"ProcessName\":\"lookup-browser\",\"ProcessId\":5202}"));
        Assert.Equal("no document", Run("document {\"ProcessName\":\"other\",\"ProcessId\":5203}").Trim());
    }

    [Theory]
    [InlineData(5301, "url", "HTTPS://Example.org", "\"DocumentName\":\"https://example.org/\",\"Document\":\"https://example.org/\",\"DocumentType\":\"url\"")]
    [InlineData(5302, "url", "no url", null)]
    [InlineData(5303, "file", "file:///docs/report.pdf", "\"DocumentName\":\"report.pdf\",\"Document\":\"file:///docs/report.pdf\",\"DocumentType\":\"file\"")]
    [InlineData(5304, null, "https://example.org/p", "\"DocumentName\":\"Page\",\"Document\":\"https://example.org/p\",\"DocumentType\":\"web\"")]
    public void Document_FollowsTheDocumentType(int processId, string documentType, string url, string expected)
    {
        Send(new { ProcessId = processId, Title = "Page", Url = url, DocumentType = documentType });

        // The doubled braces print literal braces around the JSON.
        var output = Run($"document {{\"ProcessId\":{processId}}}");
        if (expected == null)
            Assert.Equal("no document", output.Trim());
        else
            Assert.Contains(expected, output);
    }
}
