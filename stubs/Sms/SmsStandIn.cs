// Stand-in for the SMS Misr gateway (https://smsmisr.com/api/SMS/) that api.Services.SMSService
// posts to: POST {base}?environment=1&username=..&password=..&sender=..&mobile=..&language=1&message=..
// with an empty body, where only a 2xx status counts as sent. The stand-in answers at any path,
// accepts a request whose query carries username, password, sender, mobile and message, and keeps
// each accepted message in memory and as a line of messages.jsonl in its folder.
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Stubs.Sms;

/// <summary>One message the gateway accepted.</summary>
public sealed record SmsMessage(
    string Id,
    string Mobile,
    string Text,
    string Sender,
    string Username,
    string? Environment,
    string? Language,
    DateTimeOffset ReceivedAt);

public sealed class SmsStandIn : IAsyncDisposable
{
    // The query parameters SMSService sends that the gateway needs, with the SMS Misr code that
    // names each one when it is missing.
    private static readonly (string Name, string Code)[] Required =
    {
        ("username", "1903"), ("password", "1903"), ("sender", "1904"), ("mobile", "1905"), ("message", "1909"),
    };

    private static readonly JsonSerializerOptions AsWritten = new();

    private readonly string _dir;
    private readonly int _requestedPort;
    private readonly List<SmsMessage> _messages = new();
    private readonly object _fileLock = new();
    private WebApplication? _app;
    private long _nextId;

    /// <param name="dir">Folder for messages.jsonl.</param>
    /// <param name="port">Port on 127.0.0.1; 0 picks a free one (see <see cref="Port"/>).</param>
    public SmsStandIn(string dir, int port = 0)
    {
        _dir = Path.GetFullPath(dir);
        _requestedPort = port;
        _nextId = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    /// <summary>The port actually bound, known once <see cref="StartAsync"/> has returned.</summary>
    public int Port { get; private set; }

    /// <summary>An address to use as the SMS base address setting (any path is answered).</summary>
    public string BaseUrl => $"http://127.0.0.1:{Port}/api/SMS/";

    public string MessagesFile => Path.Combine(_dir, "messages.jsonl");

    /// <summary>A snapshot of the accepted messages, oldest first.</summary>
    public IReadOnlyList<SmsMessage> Messages
    {
        get { lock (_messages) return _messages.ToArray(); }
    }

    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        if (_app != null) throw new InvalidOperationException("Already started.");
        Directory.CreateDirectory(_dir);

        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = Array.Empty<string>() });
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, _requestedPort));
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        app.MapPost("/{**path}", Handle);

        await app.StartAsync(cancellationToken);
        _app = app;
        Port = new Uri(app.Urls.First()).Port;
    }

    private IResult Handle(HttpRequest request)
    {
        var query = request.Query;
        string? Get(string name) => query.TryGetValue(name, out var v) && !string.IsNullOrEmpty(v.ToString()) ? v.ToString() : null;

        var missing = Required.Where(r => Get(r.Name) == null).ToArray();
        if (missing.Length > 0)
        {
            return Results.Json(
                new { code = missing[0].Code, missing = missing.Select(m => m.Name).ToArray() },
                statusCode: StatusCodes.Status400BadRequest);
        }

        var message = new SmsMessage(
            Id: Interlocked.Increment(ref _nextId).ToString(),
            Mobile: Get("mobile")!,
            Text: Get("message")!,
            Sender: Get("sender")!,
            Username: Get("username")!,
            Environment: Get("environment"),
            Language: Get("language"),
            ReceivedAt: DateTimeOffset.Now);

        lock (_fileLock)
            File.AppendAllText(MessagesFile, JsonSerializer.Serialize(message) + "\n");
        lock (_messages) _messages.Add(message);

        // SMS Misr's own reply names the message "SMSID"; the program reads only the status.
        return Results.Json(new { code = "1901", SMSID = message.Id, mobile = message.Mobile }, AsWritten);
    }

    public async ValueTask DisposeAsync()
    {
        if (_app == null) return;
        await _app.StopAsync();
        await _app.DisposeAsync();
        _app = null;
    }
}
