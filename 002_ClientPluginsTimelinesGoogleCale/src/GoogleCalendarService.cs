/*
 * Reads a user's Google calendars and events through the Calendar v3 API with read-only OAuth
 * access. Each public call first gets a credential from GetCredentialsAsync, whose tokens persist
 * in a file store keyed by the timeline key, and then builds a new CalendarService. GetColors
 * fills the shared CalendarColors map, which GetCalendarEvents and GetCalendarList load lazily and
 * which must be set before any calendar color is converted. GetCalendarEvents filters calendars by
 * id and gathers every page of their events, while GetCalendarList maps calendars to selectable
 * items with brushes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Media = System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        /// <summary>
        /// Holds OAuth tokens; because the second argument is true, keyPath is used as the folder
        /// path itself, not as a folder under the user's application data.
        /// </summary>
        private readonly FileDataStore store;
        private readonly string clientId;
        private readonly string clientSecret;
        /// <summary>
        /// Null until GetColors runs or a caller assigns it; its keys are the color ids that
        /// calendar list entries carry in ColorId.
        /// </summary>
        private IDictionary<string, ColorDefinition> calendarColors;

        public IDictionary<string, ColorDefinition> CalendarColors
        {
            get => calendarColors;
            set => calendarColors = value;
        }

        // The API's base address: GOOGLE_CALENDAR_API_BASE, or the real one when unset
        private static string ApiBaseUri => Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_API_BASE");

        public GoogleCalendarService(string keyPath)
        {
            clientId = "XXX-YYY-ZZZ.apps.googleusercontent.com";
            clientSecret = "XXX-ZZZ";
            store = new FileDataStore(keyPath, true);
        }

        /// <summary>
        /// Replaces CalendarColors with the calendar palette from the Colors endpoint; it gets its
        /// own credential, so it can be called on its own.
        /// </summary>
        public async Task GetColors(string timelineKey)
        {
            var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            var service = new CalendarService(new BaseClientService.Initializer() { HttpClientInitializer = credential, ApplicationName = "ManicTime AddOn", BaseUri = ApiBaseUri });
            var colors = await service.Colors.Get().ExecuteAsync();

            CalendarColors = colors.Calendar;
        }

        /// <summary>
        /// The timeline key is the user id in the store, so each key keeps its own tokens; a key
        /// with no stored token starts the browser sign-in flow.
        /// </summary>
        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            try
            {
                return await GoogleWebAuthorizationBroker.AuthorizeAsync(
                    new ClientSecrets
                    {
                        ClientId = this.clientId,
                        ClientSecret = this.clientSecret
                    },
                    new[] { CalendarService.Scope.CalendarReadonly },
                    timelineKey,
                    cancellationToken,
                    store).ConfigureAwait(false);
            }
            catch (ArgumentException e)
            {
                // Any ArgumentException raised during authorization reaches the caller only as
                // this message, which points the user to the settings window.
                throw new ArgumentException("Please sign in with Google on settings window");
            }
        }

        /// <summary>
        /// Returns one group per matching calendar, in calendar list order, each holding its events
        /// between from and to.
        /// </summary>
        public async Task<CalendarGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
        {
            if (CalendarColors == null)
            {
                await GetColors(timelineKey);
            }

            var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);

            var service = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = credential,
                ApplicationName = "Oblatix",
                BaseUri = ApiBaseUri
            });

            var calendarList = await service.CalendarList.List().ExecuteAsync();

            // A null calendarIds keeps every calendar; an empty array keeps none.
            var filteredCalendarList = calendarList.Items.Where((CalendarListEntry a) => calendarIds == null || calendarIds.Contains(a.Id));

            var listOfCalenders = new List<CalendarGroup>();

            foreach (var item in filteredCalendarList)
            {
                var events = await GetCalendarEvents(service, item.Id, from, to);

                // The palette's background hex becomes a packed ARGB int, so "#FF0000" gives
                // 0xFFFF0000; a ColorId that is missing from CalendarColors throws here.
                var calendar = new CalendarGroup
                {
                    Id = item.Id,
                    Title = item.Summary,
                    Color = ColorTranslator.FromHtml(CalendarColors[item.ColorId].Background).ToArgb()
                };

                calendar.CalendarEvents = events.Items.Select(CalendarEvent.FromGoogleEvent).ToArray();

                listOfCalenders.Add(calendar);
            }

            return listOfCalenders.ToArray();
        }

        /// <summary>
        /// Collects every page of events for one calendar into a single Events object.
        /// </summary>
        public async Task<Events> GetCalendarEvents(CalendarService service, string calendarId, DateTime from, DateTime to)
        {
            var evtListReq = service.Events.List(calendarId);
            evtListReq.TimeMin = from;
            evtListReq.TimeMax = to;
            // Expands recurring events into their separate instances, so each occurrence in the
            // range comes back as its own item.
            evtListReq.SingleEvents = true;
            var calendarEvents = await evtListReq.ExecuteAsync();
            var items = calendarEvents.Items.ToList();
            // Reuses the same request with each next page token until the server stops returning
            // one; the range and expansion settings stay on the request.
            while (calendarEvents.NextPageToken != null)
            {
                evtListReq.PageToken = calendarEvents.NextPageToken;
                calendarEvents = await evtListReq.ExecuteAsync();
                items.AddRange(calendarEvents.Items);
            }
            // The returned object is the last page's response, with its Items replaced by the
            // items from all pages.
            calendarEvents.Items = items;
            return calendarEvents;
        }

        /// <summary>
        /// Lists every calendar of the account, each as an unselected item with a brush in the
        /// calendar's palette color.
        /// </summary>
        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            if (CalendarColors == null)
            {
                await GetColors(timelineKey);
            }

            var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            var service = new CalendarService(new BaseClientService.Initializer() { HttpClientInitializer = credential, ApplicationName = "ManicTime AddOn", BaseUri = ApiBaseUri });
            var calendarList = await service.CalendarList.List().ExecuteAsync();

            var returnList = calendarList.Items.Select(a => GetCalendarListItemFromCalendarListEntry(a)).ToArray();
            return returnList;
        }

        /// <summary>
        /// Turns the int back into a dictionary key, so ColorId "7" becomes 7 and then "7" again;
        /// the System.Drawing color's channels are copied into a WPF color.
        /// </summary>
        private Media.Color ConvertHexStringToColor(int colorId)
        {
            var systemColor = ColorTranslator.FromHtml(CalendarColors[colorId.ToString()].Background);
            return Media.Color.FromArgb(systemColor.A, systemColor.R, systemColor.G, systemColor.B);
        }

        private GoogleCalendarListItem GetCalendarListItemFromCalendarListEntry(CalendarListEntry calendarListEntry)
        {
            var googleCalendarListItem = new GoogleCalendarListItem();
            googleCalendarListItem.IsSelected = false;
            googleCalendarListItem.Display = calendarListEntry.Summary;
            googleCalendarListItem.Value = calendarListEntry.Id;

            googleCalendarListItem.Description = calendarListEntry.Description;
            // int.Parse needs ColorId to be a decimal number; a non-numeric or null ColorId throws
            // before the palette lookup.
            googleCalendarListItem.SelectedColor = new Media.SolidColorBrush(ConvertHexStringToColor(int.Parse(calendarListEntry.ColorId)));

            return googleCalendarListItem;
        }
    }

}
