// Accessor for Properties/Resources.resx, as the resource designer writes it.
using System.Resources;

namespace ClientPlugins.Timelines.OutlookCalendar.Properties
{
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager =>
            resourceManager ??= new ResourceManager("ClientPlugins.Timelines.OutlookCalendar.Properties.Resources", typeof(Resources).Assembly);

        internal static string NEW_TIMELINE_TITLE_DEFAULT => ResourceManager.GetString(nameof(NEW_TIMELINE_TITLE_DEFAULT));

        internal static string MINUTES => ResourceManager.GetString(nameof(MINUTES));

        internal static string UNTITLED_TIMELINE_NAME => ResourceManager.GetString(nameof(UNTITLED_TIMELINE_NAME));

        internal static string DEFAULT_TIMELINE_NAME => ResourceManager.GetString(nameof(DEFAULT_TIMELINE_NAME));
    }
}
