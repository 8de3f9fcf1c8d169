/*
 * Holds the code-behind for the wizard view that adds this timeline; it only loads the XAML
 * layout, with no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;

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
