/*
 * Obtains Microsoft identity platform access tokens for the User.Read scope and stores them, with
 * the MSAL token cache bytes, in a shared Office365Credentials object. RefreshTokenSilentlyAsync
 * first copies the stored cache bytes into serializedTokenCache, then either signs in
 * interactively or acquires a token silently from that cache. The cache callbacks move bytes
 * between this field and MSAL's in-memory cache, so the field is what gets saved back with each
 * result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365Authentication
{
    private readonly Office365Credentials globalCredentials;
    /// <summary>
    /// MSAL V3 cache bytes: filled from the credentials before a refresh, read by the before-access
    /// hook, and replaced by the after-access hook whenever MSAL changes the cache.
    /// </summary>
    private byte[] serializedTokenCache;
    /// <summary>
    /// Format label saved next to the bytes; it matches the SerializeMsalV3 call in the
    /// after-access hook.
    /// </summary>
    private const string TokenCacheFormat = "MsalV3";

    public Office365Authentication(Office365Credentials globalCredentials)
    {
        this.globalCredentials = globalCredentials;
    }

    public async Task AuthenticateAsync()
    {
        var publicClientApplication = PublicClientApplicationBuilder.Create(Parameters.AppId)
            .WithAuthority(Parameters.AuthorityIdCommon)
            .Build();
        // Only the after-access hook is set here, so the new cache is captured into
        // serializedTokenCache before it is passed on; if MSAL reports no change, the previous
        // bytes are kept.
        publicClientApplication.UserTokenCache.SetAfterAccess(OnAfterAccessTokenCache);

        var scopes = new[] { "User.Read" };
        var authResult = await publicClientApplication.AcquireTokenInteractive(scopes).ExecuteAsync();

        globalCredentials.SetGlobalCredentials(authResult, serializedTokenCache, TokenCacheFormat);
    }

    public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate)
    {
        try
        {
            serializedTokenCache = globalCredentials.SerializedTokenCache;

            // A forced re-authentication skips the silent path entirely.
            if (shouldAuthenticate)
            {
                await AuthenticateAsync().ConfigureAwait(false);
                return;
            }

            var publicClientApplication = PublicClientApplicationBuilder.Create(Parameters.AppId)
                .WithAuthority(Parameters.AuthorityIdCommon)
                .Build();
            // Loads the stored bytes into MSAL's cache on each access, so the account lookup and
            // the silent acquisition both see the saved tokens.
            publicClientApplication.UserTokenCache.SetBeforeAccess(OnBeforeAccessTokenCache);

            var accounts = await publicClientApplication.GetAccountsAsync().ConfigureAwait(false);

            // Registered after the account lookup, so only the silent acquisition's cache changes
            // are serialized back.
            publicClientApplication.UserTokenCache.SetAfterAccess(OnAfterAccessTokenCache);

            var scopes = new[] { "User.Read" };
            // Uses the first cached account, or null when none was found.
            var authResult = await publicClientApplication.AcquireTokenSilent(scopes, accounts.FirstOrDefault()).ExecuteAsync();

            globalCredentials.SetGlobalCredentials(authResult, serializedTokenCache, TokenCacheFormat);
        }
        catch (MsalUiRequiredException)
        {
            // MSAL throws this when the cache can't supply a token without user interaction, so
            // the code falls back to interactive sign-in.
            await AuthenticateAsync().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // Any other failure is traced and swallowed, leaving the shared credentials as they
            // were.
            TracingService.TraceError(e);
        }
    }

    /// <summary>
    /// Tries the MSAL V3 format first and then ADAL V3; if both fail, the errors are traced and
    /// MSAL continues with whatever its cache already holds. The false argument keeps existing
    /// entries instead of clearing them.
    /// </summary>
    private void OnBeforeAccessTokenCache(TokenCacheNotificationArgs args)
    {
        if (serializedTokenCache != null)
        {
            try
            {
                args.TokenCache.DeserializeMsalV3(serializedTokenCache, false);
            }
            catch (Exception e)
            {
                TracingService.TraceError(e);
                try
                {
                    args.TokenCache.DeserializeAdalV3(serializedTokenCache);
                }
                catch (Exception e2)
                {
                    TracingService.TraceError(e2);
                }
            }
        }
    }

    /// <summary>
    /// Serializes only when this access changed the cache, so unchanged accesses keep the previous
    /// bytes.
    /// </summary>
    private void OnAfterAccessTokenCache(TokenCacheNotificationArgs args)
    {
        if (args.HasStateChanged)
        {
            serializedTokenCache = args.TokenCache.SerializeMsalV3();
        }
    }
}
