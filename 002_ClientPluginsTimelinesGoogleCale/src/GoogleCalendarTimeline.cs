using System;
using System.Windows.Controls;
using Finkit.ManicTime.Client.AppPlugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.GroupColors;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Plugins.Timelines.EventLoaders;
using Finkit.ManicTime.Shared.Exceptions;
using Finkit.ManicTime.Shared.Plugins.Groups;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Services;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }

        public int GroupColor
        {
            get => GetPropertyValueOrDefault<int>("GroupColor");
            set => SetPropertyValueIfChanged("GroupColor", value);
        }

        public string[] CalendarsToShow
        {
            get => GetPropertyValueOrDefault<string[]>("CalendarsToShow");
            set => SetPropertyValueIfChanged("CalendarsToShow", value);
        }
    }
}
