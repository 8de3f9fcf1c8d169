/*
 * Holds one Office 365 sign-in's access token, its UTC expiry, the account email and the
 * serialized MSAL token cache with its format label. It is filled either from an authentication
 * result or from a timeline's saved options.
 */
using System;
using System.Linq;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365Credentials
{
    internal DateTimeOffset ValidUntilUtc { get; private set; }
    internal string AccessToken { get; private set; }
    internal string Email { get; private set; }
    internal byte[] SerializedTokenCache { get; private set; }
    internal string SerializedTokenCacheFormat { get; private set; }

    public Office365Credentials(DateTimeOffset validUntilUtc, string accessToken, string email,
        byte[] serializedTokenCache)
    {
        ValidUntilUtc = validUntilUtc;
        Email = email;
        AccessToken = accessToken;
        SerializedTokenCache = serializedTokenCache;
    }

    /// <summary>
    /// Leaves every property at its default until one of the setters runs.
    /// </summary>
    public Office365Credentials()
    {
    }

    public void SetGlobalCredentials(AuthenticationResult authResult, byte[] serializedTokenCache,
        string serializedTokenCacheFormat)
    {
        // ToUniversalTime gives the stored expiry a zero offset.
        ValidUntilUtc = authResult.ExpiresOn.ToUniversalTime();
        Email = authResult.Account.Username;
        AccessToken = authResult.AccessToken;
        SerializedTokenCache = serializedTokenCache;
        SerializedTokenCacheFormat = serializedTokenCacheFormat;
    }

    public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
    {
        try
        {
            ValidUntilUtc = DateTimeOffset.Parse(timeline.ValidUntilUtc);
        }
        catch (FormatException)
        {
            // An unparseable date falls back to the earliest possible time rather than failing.
            ValidUntilUtc = DateTimeOffset.MinValue;
        }

        AccessToken = timeline.AccessToken;
        // Each stored element is cast to a byte to rebuild the cache array that the authentication
        // code deserializes.
        SerializedTokenCache = timeline.SerializedTokenCache.Select(a => (byte)a).ToArray();
        SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
    }
}
