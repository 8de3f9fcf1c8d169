namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>The Microsoft sign-in application. Its registration id is not in this source: set your own.</summary>
    public static class Parameters
    {
        public const string AppId = "00000000-0000-0000-0000-000000000000";
        public const string AuthorityIdCommon = "https://login.microsoftonline.com/common";
    }
}
