using System.Resources;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    // The wizard's texts; their keys come only from the hidden StringTable, so no resource file ships with them.
    internal static class Resources
    {
        public static ResourceManager ResourceManager { get; } =
            new ResourceManager("ClientPlugins.Timelines.GoogleCalendar.Wizard.Resources", typeof(Resources).Assembly);
    }
}
