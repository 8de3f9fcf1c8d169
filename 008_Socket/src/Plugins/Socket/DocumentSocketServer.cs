/*
 * Runs a local WebSocket server that receives browser JSON messages and stores them in two static
 * LRU caches, one keyed by process id and one by process name. The tracker queries through
 * GetDocument and IsPrivate, which look up by id first and then fall back to the process name. The
 * caches are shared between this server and the DocumentExtension handlers the socket library
 * creates for each connection. A one-second timer keeps retrying server startup until one of 100
 * ports binds.
 */
using System.Timers;
using Finkit.ManicTime.Shared;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;
using Timer = System.Timers.Timer;

namespace Plugins.Socket;

public class DocumentSocketServer
{
    /// <summary>
    /// Translates a tracked process name into the name senders use as a cache key; unlisted names
    /// are looked up unchanged, and matching is case-sensitive.
    /// </summary>
    public static Dictionary<string, string> ProcessNameMap = new()
    {
        { "browser", "brave" },
        { "msedgewebview2", "msedge" },
        { "webviewappshost", "washost" }
    };

    public static LruCache<int?, BrowserMessage> DocumentCacheById
    {
        get => _documentCacheById;
        private set => _documentCacheById = value;
    }

    public static LruCache<string, BrowserMessage> DocumentCacheByProcessName
    {
        get => _documentCacheByProcessName;
        private set => _documentCacheByProcessName = value;
    }

    private static LruCache<int?, BrowserMessage> _documentCacheById = null!;
    private static LruCache<string, BrowserMessage> _documentCacheByProcessName = null!;
    private int _port = 59839;
    private WebSocketServer? _webSocket;

    public DocumentSocketServer()
    {
        // Each new instance replaces both static caches, discarding entries stored through any
        // earlier instance.
        DocumentCacheById = new(null, TimeSpan.FromMinutes(1));
        DocumentCacheByProcessName = new(null, TimeSpan.FromMinutes(1));
        InitializeWebSocket();

        // InitializeWebSocket returns at once while a server exists, so these ticks only retry
        // after every port failed.
        var timer = new Timer();
        timer.AutoReset = true;
        timer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds;
        timer.Elapsed += OnTimerElapsed;
        timer.Start();
    }

    public static DocumentInfo? GetDocument(string processName, int? processId)
    {
        var message = FindDocument(processName, processId);
        return message != null ? ExtractBrowserMessage(message) : null;
    }

    private static DocumentInfo? ExtractBrowserMessage(BrowserMessage message)
    {
        // Untyped messages become web pages named by their title; this writes into the cached
        // message itself, so later lookups take the typed path directly.
        if (message.DocumentType == null) return ExtractBrowserMessageWithDefaults(message);

        var documentType = message.DocumentType;
        // Without an explicit Document the URL is used; an unparsable "url" yields null and the
        // message produces no document.
        var document = message.Document ?? CleanUrl(message.Url, documentType);
        if (document == null) return null;
        var documentName = message.DocumentName ?? CleanDocumentName(document, documentType);

        return new DocumentInfo
        {
            DocumentName = documentName,
            Document = document,
            DocumentType = documentType,
            DocumentGroup = message.DocumentGroup
        };
    }

    private static DocumentInfo? ExtractBrowserMessageWithDefaults(BrowserMessage message)
    {
        message.DocumentName = message.Title;
        message.DocumentType = "web";
        return ExtractBrowserMessage(message);
    }

    private static string? CleanUrl(string? url, string documentType)
    {
        if (documentType != "url") return url;

        // TryCreate leaves uri null on failure, so its return value is not needed.
        Uri.TryCreate(url, UriKind.Absolute, out var uri);
        if (uri == null) return null;
        return uri.ToString();
    }

    private static string? CleanDocumentName(string document, string documentType)
    {
        if (documentType == "domain")
        {
            Uri.TryCreate(document, UriKind.Absolute, out var uri);
            if (uri == null) return null;
            return uri.Host;
        }

        if (documentType == "file")
            return Path.GetFileName(document);

        return document;
    }

    public static bool IsPrivate(string processName, int? processId)
    {
        var message = FindDocument(processName, processId);
        // A missing message or an unset flag both count as not private.
        return message is not null ? message.IsPrivate ?? false : false;
    }

    private static BrowserMessage? FindDocument(string? processName, int? processId)
    {
        // For the name fallback, a listed name such as msedgewebview2 is looked up as msedge, and
        // any other name as given.
        return DocumentCacheById.GetValueOrDefault(processId)
                    ?? DocumentCacheByProcessName.GetValueOrDefault(ProcessNameMap.GetValueOrDefault(processName.ToValue())?.ToLowerInvariant() ?? processName.ToValue());
    }

    private void OnTimerElapsed(object? sender, ElapsedEventArgs elapsedEventArgs)
    {
        InitializeWebSocket();
    }

    private void InitializeWebSocket()
    {
        if (_webSocket != null) return;
        // Tries ports 59839 through 59938 in turn and stops at the first that starts; if all fail,
        // the timer tries the whole range again.
        for (int i = 0; i < 100; i++)
        {
            try
            {
                _webSocket = new WebSocketServer("ws://127.0.0.1:" + (_port + i));
                _webSocket.Log.Level = LogLevel.Info;
                // Every library log entry at Info level or above is reported through the error
                // log.
                _webSocket.Log.Output = (logData, s) => new Exception(logData.ToString()).LogError();
                _webSocket.AddWebSocketService<DocumentExtension>("/Document");
                _webSocket.Start();
                ("Document socket server listening on port " + (_port + i)).LogInfo();

                break;
            }
            catch (Exception ex)
            {
                ex.LogError();
                // Cleared so the guard above does not treat a server that failed to start as
                // running.
                _webSocket = null;
            }
        }
    }
}

/// <summary>
/// Connection handler on /Document that keeps no state of its own and writes each message straight
/// into the static caches.
/// </summary>
public class DocumentExtension : WebSocketBehavior
{
    public DocumentExtension()
    {
        // Makes the library ignore extensions the client requests, such as per-message
        // compression.
        IgnoreExtensions = true;
    }

    protected override void OnMessage(MessageEventArgs e)
    {
        // A message carrying a process id is cached only by id, otherwise only by its process
        // name, replacing any earlier entry for that key.
        var message = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);
        if (message.ProcessId is null)
            DocumentSocketServer.DocumentCacheByProcessName[message.ProcessName.ToValue()] = message;
        else
            DocumentSocketServer.DocumentCacheById[message.ProcessId.Value] = message;
    }

    protected override void OnOpen()
    {
    }

    protected override void OnClose(CloseEventArgs e)
    {
    }

    protected override void OnError(WebSocketSharp.ErrorEventArgs e)
    {
    }
}
