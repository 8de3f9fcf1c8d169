using System;

internal static class UrlPatternMatcher
{
    private const int MinMajorVersion = 15;

    public static bool MatchesUrlPattern(string productName, string processName, int? majorVersion)
    {
        if (productName?.StartsWith("Yandex", StringComparison.OrdinalIgnoreCase) != true)
            return false;

        if (processName?.ToLowerInvariant() != "browser")
            return false;

        return majorVersion >= MinMajorVersion;
    }
}
