/*
 * Holds the names under which an Exchange calendar timeline keeps its settings, along with the RGB
 * color of its group, its order among source types and its fixed texts. All of these are
 * compile-time constants, so code that uses them gets the literal values built in.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>The timeline property names, the group's look and the texts of this plug-in.</summary>
    public static class Constants
    {
        public const string IdUsername = "Username";
        public const string IdPassword = "Password";
        public const string IdColor = "Color";
        public const string IdAccessToken = "AccessToken";
        public const string IdSerializedTokenCache = "SerializedTokenCache";
        public const string IdValidUntilUtcTicks = "ValidUntilUtc";
        public const string IdSerializedTokenCacheFormat = "SerializedTokenCacheFormat";
        public const string IdExchangeCalendarId = "ExchangeCalendarId";
        public const string IdAccount = "Account";
        public const string IdIcon = "ExchangeCalendarIcon";

        public const int SourceTypeOrder = 30;

        /// <summary>
        /// Together the three bytes give the group color as red 0, green 114, blue 198.
        /// </summary>
        public const byte GroupColorRed = 0x00;
        public const byte GroupColorGreen = 0x72;
        public const byte GroupColorBlue = 0xC6;

        public static class Language
        {
            public const string Exchange = "Exchange";
            public const string Participants = "Participants";
            public const string This_shouldnt_happen = "The timeline has neither a user name and password nor an access token.";
        }
    }
}
