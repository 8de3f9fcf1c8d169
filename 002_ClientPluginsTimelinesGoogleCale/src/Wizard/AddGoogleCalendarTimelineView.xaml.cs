using System.Windows;
using System.Windows.Controls;
using Finkit.ManicTime.Client.AppPlugins;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.GroupColors;
using Finkit.ManicTime.Plugins.Templates.Recording;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins.Groups;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public partial class AddGoogleCalendarTimelineView : ViewControl
    {
        public AddGoogleCalendarTimelineView()
        {
            InitializeComponent();
        }
    }
}
