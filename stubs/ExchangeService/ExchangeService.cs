// Stands in for the legacy Exchange calendar web service: answers FindCalendarItems (SOAP 1.1 over HTTPS, Basic
// credentials) on 127.0.0.1, from a JSON file of calendar items in the shape the plug-in's Exchange365WS client reads.
// Usage: ExchangeService <port> <cert.pem> <key.pem> <items.json> <user> <password>
using System.Globalization;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using ExchangeServiceStub;

var service = new ExchangeService(int.Parse(args[0]), X509Certificate2.CreateFromPemFile(args[1], args[2]), args[3], args[4], args[5]);
Console.WriteLine($"listening on https://127.0.0.1:{service.Port}/");
await Task.Delay(Timeout.Infinite);

namespace ExchangeServiceStub
{
    public sealed class ExchangeService : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/", Ns = "urn:exchange365ws";
        private readonly TcpListener listener;
        private readonly X509Certificate2 certificate;
        private readonly string itemsFile, credentials;

        public ExchangeService(int port, X509Certificate2 certificate, string itemsFile, string user, string password)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.certificate = certificate;
            this.itemsFile = itemsFile;
            credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}"));
            listener.Start();
            _ = Accept();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Dispose() => listener.Stop();

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        /// <summary>One request a connection: no credentials get the Basic challenge, wrong ones a fault.</summary>
        private async Task Serve(TcpClient client)
        {
            using var _ = client;
            using var ssl = new SslStream(client.GetStream());
            try
            {
                await ssl.AuthenticateAsServerAsync(certificate);
                var head = new StringBuilder();
                while (!head.ToString().EndsWith("\r\n\r\n"))
                    head.Append((char)(ssl.ReadByte() is >= 0 and var b ? b : throw new EndOfStreamException()));
                var headers = head.ToString().Split("\r\n").Skip(1).Where(l => l.Contains(':'))
                    .ToDictionary(l => l[..l.IndexOf(':')].Trim(), l => l[(l.IndexOf(':') + 1)..].Trim(), StringComparer.OrdinalIgnoreCase);
                if (headers.GetValueOrDefault("Expect") == "100-continue")
                    await ssl.WriteAsync("HTTP/1.1 100 Continue\r\n\r\n"u8.ToArray());
                // The body is read by Content-Length alone, and a request without that header is
                // taken as empty; a chunked body, which HTTP/1.1 also allows, is not decoded here.
                var body = new byte[int.Parse(headers.GetValueOrDefault("Content-Length", "0"))];
                await ssl.ReadExactlyAsync(body);

                string status = "200 OK", extra = "";
                XElement answer;
                if (!headers.TryGetValue("Authorization", out var authorization))
                {
                    (status, extra, answer) = ("401 Unauthorized", "WWW-Authenticate: Basic realm=\"Exchange\"\r\n", null);
                }
                else if (authorization != "Basic " + credentials)
                {
                    status = "500 Internal Server Error";
                    answer = new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"),
                        new XElement("faultstring", "The user name or password is incorrect."));
                }
                else
                {
                    answer = FindCalendarItems(XElement.Parse(Encoding.UTF8.GetString(body)));
                }

                var content = answer == null ? "" : new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                    new XElement(Soap + "Body", answer)).ToString(SaveOptions.DisableFormatting);
                var bytes = Encoding.UTF8.GetBytes(content);
                // Every response closes the connection after one exchange, whereas an HTTP/1.1
                // server keeps it open by default.
                await ssl.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\n{extra}Content-Type: text/xml; charset=utf-8\r\n" +
                                                             $"Content-Length: {bytes.Length}\r\nConnection: close\r\n\r\n"));
                await ssl.WriteAsync(bytes);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"[exchange stub] {ex.Message}");
            }
        }

        /// <summary>The items that overlap the view's StartDate..EndDate, by start, at most MaxEntriesReturned.</summary>
        private XElement FindCalendarItems(XElement request)
        {
            string Value(string name) => request.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
            DateTime from = Time(Value("StartDate")), to = Time(Value("EndDate"));
            var max = int.TryParse(Value("MaxEntriesReturned"), out var m) ? m : int.MaxValue;

            using var items = JsonDocument.Parse(File.ReadAllText(itemsFile));
            var found = items.RootElement.EnumerateArray()
                .Where(i => Time(i.GetProperty("End").GetString()) > from && Time(i.GetProperty("Start").GetString()) < to)
                .OrderBy(i => Time(i.GetProperty("Start").GetString()))
                .Take(max)
                .Select(i => new XElement(Ns + "CalendarItemType", i.EnumerateObject().Select(p => new XElement(Ns + p.Name,
                    p.Value.ValueKind == JsonValueKind.Array ? p.Value.EnumerateArray().Select(a => new XElement(Ns + "Attendee", a.GetString()))
                    : p.Value.ValueKind is JsonValueKind.True or JsonValueKind.False ? p.Value.GetBoolean()
                    : p.Name is "Start" or "End" ? Time(p.Value.GetString())
                    : p.Value.GetString()))));
            return new XElement(Ns + "FindCalendarItemsResponse", new XElement(Ns + "FindCalendarItemsResult", found));
        }

        /// <summary>A time without an offset is this machine's local time.</summary>
        private static DateTime Time(string text) =>
            DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal);
    }
}
