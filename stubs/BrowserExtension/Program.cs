// Stand-in for the browser extension: sends one browser message, given as JSON, to the socket part's server.
// Usage: BrowserExtension '{message as JSON}' [address]; the address may also come from BROWSER_SOCKET_URL.
using WebSocketSharp;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: BrowserExtension '{message as JSON}' [ws://127.0.0.1:59839/Document]");
    return 2;
}

var address = args.Length > 1 ? args[1]
    : Environment.GetEnvironmentVariable("BROWSER_SOCKET_URL") ?? "ws://127.0.0.1:59839/Document";
using var socket = new WebSocket(address);
socket.Connect();
if (socket.ReadyState != WebSocketState.Open)
{
    Console.Error.WriteLine($"could not connect to {address}");
    return 1;
}

// The package's server drops a message that arrives before it has opened the session (it can't hand it on
// under .NET 10), and one still queued when the close arrives: give it time to open, and wait for the pong.
Thread.Sleep(200);
socket.Send(args[0]);
if (!socket.Ping())
{
    Console.Error.WriteLine($"the server at {address} dropped the message");
    return 1;
}

Console.WriteLine($"sent to {address}");
return 0;
