/*
 * Timeline subtype that keeps its settings in the base Timeline's property store under string
 * keys, exposing a calendar list and a categories flag. Both getters write a default back into the
 * store on first read when nothing is stored yet.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Timeline
    {
        /// <summary>The type the plug-in registers; the wizard creates its timelines with it.</summary>
        public const string DEFAULT_GUID = OutlookCalendarLoaderPlugin.TimelineTypeName;

        public List<OutlookCalendar> OutlookCalendars
        {
            get
            {
                var outlookCalendars = GetPropertyValueOrDefault<List<OutlookCalendar>>("OutlookCalendars");
                if (outlookCalendars == null)
                {
                    outlookCalendars = new List<OutlookCalendar>();
                    // Writes the empty list back so the property is set from then on, not only
                    // returned.
                    OutlookCalendars = outlookCalendars;
                }
                return outlookCalendars;
            }
            set { SetPropertyValue("OutlookCalendars", value); }
        }

        public bool UseCategories
        {
            get
            {
                var propertyValue = GetPropertyValueOrDefault<bool?>("UseCategories");
                if (propertyValue == null)
                {
                    // A missing value is stored as false, so the setting is recorded rather than
                    // just defaulted.
                    UseCategories = false;
                    return false;
                }
                return propertyValue.Value;
            }
            set { SetPropertyValue("UseCategories", value); }
        }

        /// <summary>
        /// Passes every argument straight to the base Timeline; this type adds no construction
        /// state.
        /// </summary>
        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
