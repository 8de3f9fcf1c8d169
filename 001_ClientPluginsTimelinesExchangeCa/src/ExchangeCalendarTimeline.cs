/*
 * A timeline whose settings live in the base Properties dictionary under keys from Constants. Each
 * getter returns the type's default, such as null or 0, when its key is missing. Each setter
 * overwrites the stored value.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        public int Color
        {
            get { return GetPropertyValueOrDefault<int>(Constants.IdColor); }
            set { Properties[Constants.IdColor] = value; }
        }

        /// <summary>
        /// Left null when no token is stored; the importer treats any non-null value as the signal
        /// to use the Office 365 path.
        /// </summary>
        public string AccessToken
        {
            get { return GetPropertyValueOrDefault<string>(Constants.IdAccessToken); }
            set { Properties[Constants.IdAccessToken] = value; }
        }

        /// <summary>
        /// The token cache is stored as an int array, and its format string lives in a separate
        /// property.
        /// </summary>
        public int[] SerializedTokenCache
        {
            get { return GetPropertyValueOrDefault<int[]>(Constants.IdSerializedTokenCache); }
            set { Properties[Constants.IdSerializedTokenCache] = value; }
        }

        /// <summary>
        /// Kept as a string, so callers must parse it themselves.
        /// </summary>
        public string ValidUntilUtc
        {
            get { return GetPropertyValueOrDefault<string>(Constants.IdValidUntilUtcTicks); }
            set { Properties[Constants.IdValidUntilUtcTicks] = value; }
        }

        public string SerializedTokenCacheFormat
        {
            get { return GetPropertyValueOrDefault<string>(Constants.IdSerializedTokenCacheFormat); }
            set { Properties[Constants.IdSerializedTokenCacheFormat] = value; }
        }

        public string ExchangeCalendarId
        {
            get { return GetPropertyValueOrDefault<string>(Constants.IdExchangeCalendarId); }
            set { Properties[Constants.IdExchangeCalendarId] = value; }
        }

        public string Office365Account
        {
            get { return GetPropertyValueOrDefault<string>(Constants.IdAccount); }
            set { Properties[Constants.IdAccount] = value; }
        }

        /// <summary>
        /// Only forwards its arguments to the base Timeline.
        /// </summary>
        public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
