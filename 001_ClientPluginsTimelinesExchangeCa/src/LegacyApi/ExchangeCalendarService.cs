/*
 * Fetches calendar items between two times from an Exchange SOAP web service. It builds a new WCF
 * client for each call, which signs in over HTTPS with the given username and password.
 */
using ClientPlugins.Timelines.ExchangeCalendar.Exchange365WS;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
    /// <summary>
    /// Services relating to Exchange calendar.
    /// </summary>
    public class ExchangeCalendarService
    {
        /// <summary>
        /// Get calendar items from Exchange server.
        /// </summary>
        /// <param name="username">Username.</param>
        /// <param name="password">Password</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <returns>Collection of <see cref="CalendarItemType"/>.</returns>
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
        {
            // The endpoint comes from the EXCHANGE_SERVICE_URL environment variable when it is
            // set; otherwise the built-in default address is used.
            var remoteAddress = new Uri(Environment.GetEnvironmentVariable("EXCHANGE_SERVICE_URL") ?? "https://mailhost.example/eServices/ExchangeServicePortType");
            // Transport mode needs an https address and sends the username and password as HTTP
            // Basic credentials.
            var binding = new BasicHttpBinding
            {
                Security =
                {
                    Mode = BasicHttpSecurityMode.Transport,
                    Transport = { ClientCredentialType = HttpClientCredentialType.Basic }
                }
            };
            var endpointAddress = new EndpointAddress(remoteAddress);
            using var exchangeServicePtClient = new ExchangeServicePortTypeClient(binding, endpointAddress);

            exchangeServicePtClient.ClientCredentials.UserName.UserName = username;
            exchangeServicePtClient.ClientCredentials.UserName.Password = password;

            // The view spans from to to and asks for at most 100 entries;
            // MaxEntriesReturnedSpecified must be true, or the generated proxy leaves the limit
            // out of the request.
            var calendarView = new CalendarViewType() { StartDate = from, EndDate = to, MaxEntriesReturned = 100, MaxEntriesReturnedSpecified = true };
            try
            {
                // The using declaration disposes the client when the method exits, after this call
                // has returned or thrown.
                return exchangeServicePtClient.FindCalendarItems(calendarView);
            }
            catch
            {
                // Closing a faulted channel throws and would hide the call's own error.
                exchangeServicePtClient.Abort();
                throw;
            }
        }
    }
}
