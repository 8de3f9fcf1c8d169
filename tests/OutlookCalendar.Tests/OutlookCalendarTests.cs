/*
 * Loads the Outlook calendar plugin into a PluginHost, where reading calendars fails because there
 * is no COM. It checks that the failure comes back as one error line. The wizard is driven through
 * its private EnsureConnection by reflection, after its State and checked folders have been set,
 * to see what it writes into the timeline before the connection fails. The OutlookGroups tests
 * check the default-group rules directly, without the host.
 */
using System.Reflection;
using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using HostStandIn;

// The Outlook calendar part as the example host joins it. There is no Outlook (COM) here: reading fails.
public class OutlookCalendarTests
{
    /// <summary>
    /// The second calendar has no OutlookCalendarId.
    /// </summary>
    private const string Calendars = """{"OutlookCalendars":[{"Name":"Work","OutlookCalendarId":"id1"},{"Name":"Home"}],"UseCategories":true}""";
    private readonly PluginHost host = new(new GlobalAppSettings(Path.GetTempPath()));

    public OutlookCalendarTests() => host.LoadPlugins(new[] { typeof(OutlookCalendarLoaderPlugin).Assembly });

    private string[] Run(string line)
    {
        var output = new StringWriter();
        new Commands(host, output).Run(line);
        return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    [Fact]
    public void PluginsListsTheTimelineSourceTypeWizardLoaderAndFetcher()
    {
        var output = string.Join("\n", Run("plugins"));
        const string type = OutlookCalendarLoaderPlugin.TimelineTypeName;
        Assert.Contains($"timeline type: {type}", output);
        // The trailing space makes sure the type name is followed by more text rather than being a
        // prefix of a longer name.
        Assert.Contains($"source type: {type} ", output);
        Assert.Contains($"wizard: {type}", output);
        Assert.Contains($"day-view loader: {type}: " + typeof(OutlookCalendarDayViewLoader).FullName, output);
        Assert.Contains($"activity fetcher: {type}: " + typeof(OutlookCalendarActivityFetcher).FullName, output);
    }

    [Theory]
    [InlineData("dayview")]
    [InlineData("search")]
    public void TheComErrorIsHandedBackToTheHost(string command)
    {
        var lines = Run($"{command} OutlookCalendar 2024-03-01 2024-03-02 {Calendars}");
        // Assert.Single requires the failure to produce exactly one output line.
        Assert.StartsWith("error: ", Assert.Single(lines));
    }

    /// <summary>
    /// Builds the wizard from the host's factory under the type name. Each folder gets the Id of
    /// its name plus "Id", for example "Team" gets "TeamId". The method then calls the private
    /// EnsureConnection and returns its bool. A null timeline is allowed and makes the wizard
    /// create one.
    /// </summary>
    private (AddOutlookCalendarSourceTimelineViewModel, bool) Save(OutlookCalendarTimeline timeline, params (string Name, bool Checked)[] folders)
    {
        var wizard = (AddOutlookCalendarSourceTimelineViewModel)host.Wizards[OutlookCalendarLoaderPlugin.TimelineTypeName]();
        wizard.State = new TimelineEditorWizardState { Timeline = timeline };
        wizard.OutlookCalendars = folders.Select(f => new OutlookCalendarModelItem
            { IsChecked = f.Checked, OutlookCalendarFolder = new OutlookCalendarFolder { Name = f.Name, Id = f.Name + "Id" } }).ToList();
        var saved = (bool)typeof(AddOutlookCalendarSourceTimelineViewModel)
            .GetMethod("EnsureConnection", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(wizard, null)!;
        return (wizard, saved);
    }

    [Fact]
    public void TheWizardTakesTheDefaultIntervalAndTheCheckedCalendarsThenReadsOutlook()
    {
        var timeline = (OutlookCalendarTimeline)host.CreateTimeline(OutlookCalendarTimeline.DEFAULT_GUID, null);
        // Work is already on the timeline with colour 7, which should survive re-saving.
        timeline.OutlookCalendars = new() { new OutlookCalendar { Name = "Work", Color = 7 } };
        // Home is unchecked and so is dropped. Team is new and gets the default colour checked
        // below.
        var (wizard, saved) = Save(timeline, ("Work", true), ("Home", false), ("Team", true));

        Assert.False(saved);
        // The default interval "1" turns into a MaxProcessingInterval of one minute.
        Assert.Equal("1", wizard.UpdateInterval);
        Assert.Equal(TimeSpan.FromMinutes(1), timeline.MaxProcessingInterval);
        Assert.Equal(new[] { "Work:WorkId:7", $"Team:TeamId:{ColorHelper.FromRgb(0x44, 0x72, 0xC4)}" },
            timeline.OutlookCalendars.Select(c => $"{c.Name}:{c.OutlookCalendarId}:{c.Color}"));
        // The connection step fails with ArgumentNullException, and saved is false.
        Assert.IsType<ArgumentNullException>(wizard.Error); // no Outlook here
        Assert.True(wizard.ConnectionStatusVisible);
        // No changed timeline is recorded when the connection fails.
        Assert.Empty(wizard.State.ChangedTimelines);
    }

    [Fact]
    public void ANewTimelineIsMadeAsTheRegisteredTypeAndNoCheckedCalendarStopsBeforeOutlook()
    {
        var (wizard, saved) = Save(null, ("Work", true));
        Assert.False(saved);
        Assert.IsType<ArgumentNullException>(wizard.Error);

        (wizard, saved) = Save(null, ("Work", false));
        Assert.False(saved);
        Assert.Null(wizard.Error);
    }

    private static Group G(string name) => new() { Name = name };

    [Fact]
    public void GetGroupNeedsADefaultAndTakesTheFirstKnownCategory()
    {
        var groups = new OutlookGroups { G("Work"), G("Home") };
        // Without a default group, GetGroup throws even for a name in the collection.
        Assert.Throws<InvalidOperationException>(() => groups.GetGroup("Work"));
        var calendar = G("Calendar");
        groups.SetDefaultGroup(calendar);

        Assert.Same(calendar, groups.GetGroup(""));
        // Categories are split on commas and trimmed. Home is returned even though Work comes
        // first in the collection.
        Assert.Equal("Home", groups.GetGroup(" Home , Work").Name);
        // When the first category is unknown, the default is returned, even though a later one,
        // Work, is known.
        Assert.Same(calendar, groups.GetGroup("Other, Work"));
    }

    [Fact]
    public void SetDefaultGroupReplacesTheOldDefault()
    {
        var groups = new OutlookGroups { G("Work") };
        groups.SetDefaultGroup(G("First"));
        var second = G("Second");
        groups.SetDefaultGroup(second);
        // The new default is added at the end and the previous default, First, is removed.
        Assert.Equal(new[] { "Work", "Second" }, groups.Select(g => g.Name));
        Assert.Same(second, groups.DefaultGroup);
    }
}
