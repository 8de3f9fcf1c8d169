/*
 * Fetches calendar items for a date range over HTTP, using an access token held in shared
 * credentials and renewing it first when it expires within a margin. GetEvents copies the
 * timeline's stored credentials into the shared ones, then blocks on GetCalendarItems.
 * GetCalendarItems calls Refresh, sends the request with the token, throws on a non-success
 * status, and deserializes one property of the returned JSON object with a custom converter. After
 * a renewal with a timeline given, the new token, expiry, cache and account are written to the
 * timeline and saved.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#nullable disable
namespace ClientPlugins.Timelines.ExchangeCalendar
{
  public class Office365CalendarService
  {
    private readonly Office365Authentication authentication;
    /// <summary>
    /// Holds the token, expiry and token cache that every request reads and that are copied to the
    /// timeline after a renewal.
    /// </summary>
    private readonly Office365Credentials globCredentials;
    private readonly TimelinesMessageClient timelinesMessageClient;

    public Office365CalendarService(
      Office365Credentials globCredentials,
      Office365Authentication authentication,
      TimelinesMessageClient timelinesMessageClient)
    {
      this.globCredentials = globCredentials;
      this.authentication = authentication;
      this.timelinesMessageClient = timelinesMessageClient;
    }

    /// <summary>The calendar items of the range, read with the credentials the timeline keeps (loaded into the shared ones).</summary>
    public static Office365CalendarItem[] GetEvents(
      Office365CalendarService service,
      DateTime from,
      DateTime to,
      ExchangeCalendarTimeline timeline)
    {
      service.globCredentials.SetGlobalCredentialsFromTimelineOptions(timeline);
      // Blocks the caller until the async fetch completes, so a failed request surfaces here as
      // the thrown exception.
      return service.GetCalendarItems(from, to, timeline).GetAwaiter().GetResult();
    }

    public async Task<Office365CalendarItem[]> GetCalendarItems(
      DateTime from,
      DateTime to,
      ExchangeCalendarTimeline timeline = null)
    {
      // Refresh runs first so the token read on the next line is the renewed one when it was near
      // expiry.
      await this.Refresh(timeline).ConfigureAwait(false);
      AuthenticationHeaderValue authorization = new AuthenticationHeaderValue(StringResources.GetString(36192), this.globCredentials.AccessToken);
      string content;
      // A new client is made per call and disposed once the body has been read.
      using (HttpClient http = new HttpClient())
      {
        http.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(StringResources.GetString(36185)));
        http.DefaultRequestHeaders.Add(StringResources.GetString(36168), StringResources.GetString(35506));
        http.DefaultRequestHeaders.Authorization = authorization;
        // Both ends of the range are formatted with the same format string between fixed URL
        // parts.
        string url = $"{StringResources.GetString(35497)}{from.ToString(StringResources.GetString(35561))}{StringResources.GetString(35559)}{to.ToString(StringResources.GetString(35561))}{StringResources.GetString(35544)}";
        HttpResponseMessage response = await http.GetAsync(url).ConfigureAwait(false);
        content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        // The body is read before the status check so a failed response's text goes into the
        // exception message.
        if (!response.IsSuccessStatusCode)
          throw new Exception($"{StringResources.GetString(35542)}{response.StatusCode}{StringResources.GetString(35386)}{content}");
      }
      string value = JObject.Parse(content)[StringResources.GetString(35339)].ToString();
      return JsonConvert.DeserializeObject<Office365CalendarItem[]>(value, new Convertor());
    }

    private async Task Refresh(ExchangeCalendarTimeline timeline)
    {
      // The margin renews a token that is still valid: with a margin of M minutes, any token
      // expiring within the next M minutes is renewed.
      TimeSpan margin = TimeSpan.FromMinutes(ArrayResources.GetDouble(0));
      if (this.globCredentials.ValidUntilUtc < DateTime.UtcNow.Add(margin))
      {
        // Without a stored token cache there is nothing to refresh silently, so full
        // authentication runs instead.
        if (this.globCredentials.SerializedTokenCache == null)
        {
          await this.authentication.AuthenticateAsync().ConfigureAwait(false);
        }
        else
        {
          await this.authentication.RefreshTokenSilentlyAsync(false).ConfigureAwait(false);
        }
        // With no timeline, the renewed credentials stay only in the shared object.
        if (timeline != null)
          this.SaveCredentialsToTimeline(timeline);
      }
    }

    private void SaveCredentialsToTimeline(ExchangeCalendarTimeline timeline)
    {
      timeline.AccessToken = this.globCredentials.AccessToken;
      timeline.ValidUntilUtc = this.globCredentials.ValidUntilUtc.ToString();
      // The token cache bytes are stored as ints, one per byte.
      timeline.SerializedTokenCache = this.globCredentials.SerializedTokenCache.Select(b => (int) b).ToArray();
      timeline.Office365Account = this.globCredentials.Email;
      // Blocks on the save, and the returned version is copied back onto the local timeline.
      Timeline updatedTimeline = this.timelinesMessageClient.UpdateTimeline(timeline, CancellationToken.None).Result;
      timeline.Version = updatedTimeline.Version;
    }
  }
}
