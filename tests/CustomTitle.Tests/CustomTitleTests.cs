/*
 * Runs the custom-title plugin through PluginHost. Each test writes tab-separated rules into a
 * data folder, loads the plugin assembly, then asks the one registered IDocumentRetreiver for the
 * document behind a window title, executable and process id. WriteJumpList builds a compound file
 * in the DestList layout that AutomaticDestination reads, so a recent-file entry can turn a bare
 * title into a full path. Every instance works in its own temp directory and points
 * XDG_CONFIG_HOME into it. Load must run before Find, and Dispose disposes the loaded plugins
 * before deleting the directory.
 */
using System.Text;
using Finkit.ManicTime.Shared.AppSettings;
using HostStandIn;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using OpenMcdf;
using Plugins.CustomTitle;

// The custom-title part as the example host joins it. The jump-list folder is found under XDG_CONFIG_HOME here.
public sealed class CustomTitleTests : IDisposable
{
    private const string NotepadRule = "notepad.exe\t^(.*) - Notepad$";
    /// <summary>
    /// A fresh GUID per instance keeps the rules, legacy file and jump lists of one test out of
    /// another's way.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "ct-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Set only by Load, so it stays null in a test that never loads; Dispose allows for that with
    /// ?. and an empty fallback.
    /// </summary>
    private PluginHost host;

    public CustomTitleTests()
    {
        Directory.CreateDirectory(Data);
        // Process-wide setting; it makes the plugin look for jump lists under dir/config, which is
        // the folder the JumpLists property builds.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dir, "config"));
    }

    private string Data => Path.Combine(dir, "data");
    private string Rules => Path.Combine(Data, "CustomTitle.txt");
    private string Legacy => Path.Combine(Data, "CustomTitle.json");
    private string JumpLists => Path.Combine(dir, "config", "Microsoft", "Windows", "Recent", "AutomaticDestinations");

    /// <summary>
    /// With no rules, no file is written, so the plugin's own first-start handling decides what
    /// CustomTitle.txt holds. The host is returned so a caller can change Settings right after
    /// loading.
    /// </summary>
    private PluginHost Load(params string[] rules)
    {
        if (rules.Length > 0)
            File.WriteAllText(Rules, string.Join(Environment.NewLine, rules));
        host = new PluginHost(new GlobalAppSettings(Data));
        host.LoadPlugins(new[] { typeof(Plugins.CustomTitle.PluginRegistrator).Assembly });
        return host;
    }

    /// <summary>
    /// Single() also asserts that exactly one retriever is registered. The process id defaults to
    /// null; only the cache tests pass one.
    /// </summary>
    private DocumentInfo Find(string title, int? processId = null, string exe = @"C:\Windows\notepad.exe") =>
        host.GetAll<IDocumentRetreiver>().Single().GetDocument(new ApplicationInfo { FilePath = exe, MainWindowTitle = title, ProcessId = processId });

    /// <summary>
    /// Version 4 is above 1, so the reader expects the 20-byte block and the trailing int32 that
    /// each entry carries here. An entry is 100 zero bytes, a file time, 20 bytes, the path length
    /// in characters as a ushort, then the UTF-16 path; for a 30-character path the reader takes 60
    /// bytes.
    /// </summary>
    private void WriteJumpList(params string[] paths)
    {
        Directory.CreateDirectory(JumpLists);
        var destList = new BinaryWriter(new MemoryStream());
        destList.Write(4);
        destList.Write(paths.Length);
        destList.Write(new byte[24]);
        foreach (var path in paths)
        {
            destList.Write(new byte[100]);
            destList.Write(DateTime.UtcNow.ToFileTimeUtc());
            destList.Write(new byte[20]);
            destList.Write((ushort)path.Length);
            destList.Write(Encoding.Unicode.GetBytes(path));
            destList.Write(0);
        }
        using var root = RootStorage.Create(Path.Combine(JumpLists, "9b9cdc69c1c24e2b.automaticDestinations-ms"));
        using var stream = root.CreateStream("DestList");
        // The whole buffer is built first, so the entry count written up front matches
        // paths.Length.
        stream.Write(((MemoryStream)destList.BaseStream).ToArray());
    }

    [Fact]
    public void FirstStartCreatesTheConfigurationFileFromTheDefaultText()
    {
        Load();
        Assert.Equal(Resource.DefaultRules, File.ReadAllText(Rules));
        Assert.StartsWith("*", Resource.DefaultRules);
        // The default text yields no document for a title that NotepadRule would match.
        Assert.Null(Find("todo.txt - Notepad"));
    }

    [Theory]
    [InlineData("mine", null, "mine", false)]           // moved where no configuration file is
    [InlineData("default", null, "default", false)]     // the default text is dropped, the file made anew
    [InlineData("mine", "default", "mine", false)]      // replaces a configuration file that holds the default text
    [InlineData("mine", "theirs", "theirs", true)]      // an edited configuration file is kept, the legacy file left
    public void TheLegacyFileIsMovedOrDropped(string legacy, string configuration, string expected, bool legacyLeft)
    {
        // Maps "default" to the shipped default text, so rows can compare against it without
        // repeating it.
        string Text(string t) => t == "default" ? Resource.DefaultRules : t;
        File.WriteAllText(Legacy, Text(legacy));
        if (configuration != null)
            File.WriteAllText(Rules, Text(configuration));
        Load();
        Assert.Equal(Text(expected), File.ReadAllText(Rules));
        Assert.Equal(legacyLeft, File.Exists(Legacy));
    }

    [Fact]
    public void DocumentPrintsWhatTheRulePicksOutOfTheTitle()
    {
        Load(NotepadRule);
        string Run(string window)
        {
            var output = new StringWriter();
            // The command's argument is an ApplicationInfo in JSON; the printed line names the
            // retriever and serializes the DocumentInfo.
            new Commands(host, output).Run("document " + window);
            return output.ToString().Trim();
        }

        // With no jump list, Document falls back to the matched name, and Url comes out as
        // about:blank.
        Assert.Equal("""document from CustomTitleRetreiver: {"DocumentName":"todo.txt","Document":"todo.txt","DocumentType":null,"DocumentGroup":null,"Url":"about:blank"}""",
            Run("""{"FilePath":"C:\\Windows\\notepad.exe","MainWindowTitle":"todo.txt - Notepad"}"""));
        Assert.Equal("no document", Run("""{"FilePath":"C:\\Windows\\notepad.exe","MainWindowTitle":"Notepad"}"""));
        // The title matches, but a rule for one executable does not apply to another.
        Assert.Equal("no document", Run("""{"FilePath":"C:\\Windows\\write.exe","MainWindowTitle":"todo.txt - Notepad"}"""));
    }

    [Fact]
    public void EditingTheRulesFileTakesEffectAtTheNextLookup()
    {
        Load(NotepadRule);
        Assert.Null(Find("a.rtf - WordPad", exe: @"C:\wordpad.exe"));
        File.AppendAllText(Rules, Environment.NewLine + "wordpad.exe\t^(.*) - WordPad$");
        // Polls every 50 ms for up to five seconds because the reload may lag the write; the final
        // assert fails if it never lands.
        var until = DateTime.UtcNow.AddSeconds(5);
        while (Find("a.rtf - WordPad", exe: @"C:\wordpad.exe") == null && DateTime.UtcNow < until)
            Thread.Sleep(50);
        Assert.Equal("a.rtf", Find("a.rtf - WordPad", exe: @"C:\wordpad.exe")?.DocumentName);
    }

    [Fact]
    public void TheJumpListGivesTheFullPathAndTheCacheKeepsItForTheProcess()
    {
        WriteJumpList(@"C:\Users\me\Documents\todo.txt");
        Load(NotepadRule);
        // Process id 7 gets the jump list's full path.
        Assert.Equal(@"C:\Users\me\Documents\todo.txt", Find("todo.txt - Notepad", 7).DocumentPath);
        Directory.Delete(JumpLists, true);
        Directory.CreateDirectory(JumpLists);
        // With the jump list emptied, process 7 still gets the full path, so it was kept for that
        // process; process 8 gets only the title.
        Assert.Equal(@"C:\Users\me\Documents\todo.txt", Find("todo.txt - Notepad", 7).DocumentPath);
        Assert.Equal("todo.txt", Find("todo.txt - Notepad", 8).DocumentPath);
    }

    [Theory]
    [InlineData(5, @"C:\docs\todo.txt")] // five misses keep nothing: the jump list is read again
    [InlineData(6, "todo.txt")]           // the sixth keeps the title for the process
    public void WithRetriesTheTitleIsKeptForTheProcessFromTheSixthMiss(int misses, string expected)
    {
        // The first list holds no entry that fits the title, so each lookup before the rewrite
        // misses.
        WriteJumpList(@"C:\a.txt");
        Load(NotepadRule).Settings.Set(SettingKeys.RetryRecentFileOnFailure, true);
        for (var i = 0; i < misses; i++)
            Assert.Equal("todo.txt", Find("todo.txt - Notepad", 9).DocumentPath);
        WriteJumpList(@"C:\docs\todo.txt");
        Assert.Equal(expected, Find("todo.txt - Notepad", 9).DocumentPath);
    }

    /// <summary>
    /// Rows trace the columns: the first non-empty group names the document; the seventh column
    /// formats the path from $1, and no match gives null; a regex in the fifth column supplies the
    /// path group, so ^(.*)\.txt on "x.txt - App" gives x.
    /// </summary>
    [Theory]
    [InlineData("app.exe\t^(?:\\[(.*)\\] )?(.*) - App$", "x.txt - App", "x.txt", "x.txt")]              // first non-empty group
    [InlineData("app.exe\t^Editing (\\S+)$\t\t\t\t\t$1.doc", "Editing report", "report.doc", "report.doc")] // Format
    [InlineData("app.exe\t^Editing (\\S+)$\t\t\t\t\t$1.doc", "Reading report", null, null)]               // Format unmatched
    [InlineData("app.exe\t^(.*) - App$\t\t\t^(.*) - App$\t\t\tFile: $1", "x.txt - App", "x.txt", "File: x.txt")] // Prefix/Suffix
    [InlineData("app.exe\t^(.*) - App$\t\t\t^(.*)\\.txt", "x.txt - App", "x.txt", "x")]                  // Prefix group
    public void RulesPickTheDocumentAndTitle(string rule, string title, string name, string path)
    {
        Load(rule);
        var document = Find(title, exe: @"C:\app.exe");
        Assert.Equal(name, document?.DocumentName);
        Assert.Equal(path, document?.DocumentPath);
    }

    [Fact]
    public void ALineWithoutATabLosesNoRules()
    {
        // The tab-less line is skipped and the rule after it still applies.
        Load("a line without a tab", NotepadRule);
        Assert.Equal("todo.txt", Find("todo.txt - Notepad")?.DocumentName);
    }

    public void Dispose()
    {
        // Plugins are disposed before the directory they used is deleted.
        foreach (var plugin in host?.Plugins.OfType<IDisposable>() ?? Enumerable.Empty<IDisposable>())
            plugin.Dispose();
        Directory.Delete(dir, true);
    }
}
