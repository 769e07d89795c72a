// Stand-in for the Kashier payment API (https://api.kashier.io, https://test-api.kashier.io) that
// api.Services.PaymentService creates its payment sessions with: POST {base}/v3/payment/sessions
// with headers Authorization (secret key) and api-key, and a JSON body naming merchantId, amount,
// order, currency, merchantRedirect, webhookUrl, customer, ... The stand-in checks the request,
// creates a session, answers it with the fields KashierSessionDto reads, and keeps it in memory and
// as sessions/{id}.json in its folder. It is a billing stand-in: it never marks anything paid and
// never calls the webhook; a payment completes only when a test or a person posts a webhook signed
// with Sign (the way api.Helpers.SignatureValidator checks it) to the webhookUrl kept with the session.
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Stubs.Kashier;

/// <summary>A payment session as the stand-in created it.</summary>
/// <param name="ApiKey">The api-key header: the key a webhook for this session is signed with.</param>
/// <param name="SecretKey">The Authorization header.</param>
/// <param name="ResponseJson">The JSON body answered to the caller.</param>
public sealed record KashierSession(
    string Id,
    string Status,
    string MerchantId,
    string Order,
    decimal Amount,
    string Currency,
    string? MerchantRedirect,
    string? WebhookUrl,
    string? CustomerEmail,
    string? CustomerReference,
    string ApiKey,
    string SecretKey,
    string SessionUrl,
    DateTime CreatedAt,
    string ResponseJson);

public sealed partial class KashierStandIn : IAsyncDisposable
{
    private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };

    private readonly string _dir;
    private readonly int _requestedPort;
    private readonly List<KashierSession> _sessions = new();
    private WebApplication? _app;

    /// <param name="dir">Folder for the sessions/ files.</param>
    /// <param name="port">Port on 127.0.0.1; 0 picks a free one (see <see cref="Port"/>).</param>
    public KashierStandIn(string dir, int port = 0)
    {
        _dir = Path.GetFullPath(dir);
        _requestedPort = port;
        SessionsDir = Path.Combine(_dir, "sessions");
    }

    /// <summary>The port actually bound, known once <see cref="StartAsync"/> has returned.</summary>
    public int Port { get; private set; }

    /// <summary>The base address for the Kashier base URL settings (live or test); no trailing slash.</summary>
    public string BaseUrl => $"http://127.0.0.1:{Port}";

    public string SessionsDir { get; }

    /// <summary>A snapshot of the sessions created, oldest first.</summary>
    public IReadOnlyList<KashierSession> Sessions
    {
        get { lock (_sessions) return _sessions.ToArray(); }
    }

    public KashierSession? FindByOrder(string order)
    {
        lock (_sessions) return _sessions.LastOrDefault(s => s.Order == order);
    }

    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        if (_app != null) throw new InvalidOperationException("Already started.");
        Directory.CreateDirectory(SessionsDir);

        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = Array.Empty<string>() });
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, _requestedPort));
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        app.MapPost("/v3/payment/sessions", CreateSession);
        app.MapGet("/session/{id}", GetSession);

        await app.StartAsync(cancellationToken);
        _app = app;
        Port = new Uri(app.Urls.First()).Port;
    }

    private async Task<IResult> CreateSession(HttpRequest request)
    {
        var secretKey = request.Headers.Authorization.ToString();
        var apiKey = request.Headers["api-key"].ToString();
        if (string.IsNullOrWhiteSpace(secretKey) || string.IsNullOrWhiteSpace(apiKey))
            return Error(StatusCodes.Status401Unauthorized, "Both the Authorization (secret key) and api-key headers are required.");

        JsonObject body;
        try
        {
            body = await JsonNode.ParseAsync(request.Body) as JsonObject
                   ?? throw new JsonException("The body is not a JSON object.");
        }
        catch (JsonException e)
        {
            return Error(StatusCodes.Status400BadRequest, "Invalid JSON body: " + e.Message);
        }

        var merchantId = Text(body["merchantId"]);
        var order = Text(body["order"]);
        var amountText = Text(body["amount"]);
        var missing = new[] { ("merchantId", merchantId), ("amount", amountText), ("order", order) }
            .Where(f => string.IsNullOrWhiteSpace(f.Item2)).Select(f => f.Item1).ToArray();
        if (missing.Length > 0)
            return Error(StatusCodes.Status400BadRequest, "Missing " + string.Join(", ", missing) + ".");
        if (!decimal.TryParse(amountText, System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture, out var amount) || amount <= 0)
            return Error(StatusCodes.Status400BadRequest, $"Invalid amount '{amountText}'.");

        var id = RandomNumberGenerator.GetHexString(24, lowercase: true);
        var now = DateTime.UtcNow;
        var currency = Text(body["currency"]) ?? "EGP";
        var merchantRedirect = Text(body["merchantRedirect"]);
        var webhookUrl = Text(body["webhookUrl"]);
        var customer = body["customer"] as JsonObject;
        var sessionUrl = $"{request.Scheme}://{request.Host}/session/{id}";
        var maxFailureAttempts = body["maxFailureAttempts"] is JsonValue m && m.TryGetValue<int>(out var n) ? n : 3;
        var allowedMethods = body["allowedMethods"] switch
        {
            JsonArray a => string.Join(",", a.Select(Text)),
            var v => Text(v),
        };

        var paymentParams = new JsonObject
        {
            ["amount"] = amount,
            ["originalAmount"] = amount,
            ["currency"] = currency,
            ["order"] = order,
            ["merchantRedirect"] = merchantRedirect,
            ["webhookUrl"] = webhookUrl,
            ["display"] = Text(body["display"]),
            ["allowedMethods"] = allowedMethods,
            ["brandColor"] = Text(body["brandColor"]),
            ["interactionSource"] = Text(body["interactionSource"]),
        };
        if (customer != null)
            paymentParams["customer"] = new JsonObject
            {
                ["email"] = Text(customer["email"]),
                ["reference"] = Text(customer["reference"]),
            };

        const string status = "CREATED";
        var response = new JsonObject
        {
            ["_id"] = id,
            ["status"] = status,
            ["merchantId"] = merchantId,
            ["apiKey"] = apiKey,
            ["sessionUrl"] = sessionUrl,
            ["failureAttempts"] = 0,
            ["maxFailureAttempts"] = maxFailureAttempts,
            ["capturedAmount"] = 0m,
            ["refundedAmount"] = 0m,
            ["createdAt"] = now,
            ["updatedAt"] = now,
            ["paymentParams"] = paymentParams,
            ["history"] = new JsonArray(new JsonObject { ["status"] = status, ["date"] = now }),
        };
        var responseJson = response.ToJsonString();

        var session = new KashierSession(id, status, merchantId!, order!, amount, currency, merchantRedirect,
            webhookUrl, Text(customer?["email"]), Text(customer?["reference"]), apiKey, secretKey, sessionUrl, now,
            responseJson);

        var record = new JsonObject
        {
            ["session"] = JsonNode.Parse(responseJson),
            ["webhookUrl"] = webhookUrl,
            ["request"] = body.DeepClone(),
        };
        await File.WriteAllTextAsync(Path.Combine(SessionsDir, id + ".json"), record.ToJsonString(Indented));
        lock (_sessions) _sessions.Add(session);

        return Results.Content(responseJson, "application/json", statusCode: StatusCodes.Status201Created);
    }

    // What a browser sent to sessionUrl sees: the session as it was answered (it stays CREATED).
    private IResult GetSession(string id)
    {
        KashierSession? session;
        lock (_sessions) session = _sessions.FirstOrDefault(s => s.Id == id);
        if (session != null) return Results.Content(session.ResponseJson, "application/json");

        var path = Path.Combine(SessionsDir, Path.GetFileName(id) + ".json");
        if (File.Exists(path) && JsonNode.Parse(File.ReadAllText(path))?["session"] is JsonNode kept)
            return Results.Content(kept.ToJsonString(), "application/json");
        return Error(StatusCodes.Status404NotFound, $"No session {id}.");
    }

    private static IResult Error(int status, string message) =>
        Results.Json(new { status = "FAILURE", message }, statusCode: status);

    // A JSON string or number as text; null for anything else.
    private static string? Text(JsonNode? node) => node is JsonValue v
        ? v.GetValueKind() switch
        {
            JsonValueKind.String => v.GetValue<string>(),
            JsonValueKind.Number => v.ToJsonString(),
            _ => null,
        }
        : null;

    public async ValueTask DisposeAsync()
    {
        if (_app == null) return;
        await _app.StopAsync();
        await _app.DisposeAsync();
        _app = null;
    }
}
