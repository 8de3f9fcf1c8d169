// Stand-in for the host's Windows UI Automation helpers. There is no UI Automation here: a path through a
// window's controls finds no address bar, and no window is top-most.
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace Plugins.Common
{
    public interface IAutomationDocumentRetreiver
    {
        DocumentInfo GetDocumentFromProcess(IntPtr windowHandle);

        bool TestRules(IntPtr windowHandle);
    }

    /// <summary>One step down a window's control tree: the first child of this control type.</summary>
    public class AutomationNodeRule
    {
        public AutomationNodeRule(ControlType controlType)
        {
        }
    }

    /// <summary>Would follow the rules from a window down to the control that holds the address; here it finds none.</summary>
    public class AutomationPath
    {
        public AutomationPath(AutomationNodeRule[] rules, ILogger logger)
        {
        }

        public Uri GetUrl(IntPtr windowHandle) => null;
    }

    public class AutomationUrlRetreiverHelper
    {
        public string DataSourceWeb => "web";
    }

    public static class UIAWindowHandleHelper
    {
        public static bool IsTopMostWindow(IntPtr windowHandle) => false;
    }
}
