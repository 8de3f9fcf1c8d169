/*
 * Defines a timeline type that has no fields of its own: its group color, user key and list of
 * calendars are read and written through the base Timeline's property accessors, each under its
 * own string key. Getters fall back to the accessor's default when nothing is stored.
 */
using System;
using System.Windows.Controls;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Services;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        /// <summary>
        /// Passes every argument straight to the base constructor and sets no state of its own.
        /// </summary>
        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }

        public int GroupColor
        {
            get => GetPropertyValueOrDefault<int>("GroupColor");
            set => SetPropertyValueIfChanged("GroupColor", value);
        }

        // The key of the user's stored Google token
        public string UserKey
        {
            // Reads and writes the "UserKey" entry; the key string must stay identical in both
            // accessors.
            get => GetPropertyValueOrDefault<string>("UserKey");
            set => SetPropertyValueIfChanged("UserKey", value);
        }

        public string[] CalendarsToShow
        {
            // With no stored entry, this yields the accessor's default for a string array rather
            // than an empty list.
            get => GetPropertyValueOrDefault<string[]>("CalendarsToShow");
            set => SetPropertyValueIfChanged("CalendarsToShow", value);
        }
    }
}
