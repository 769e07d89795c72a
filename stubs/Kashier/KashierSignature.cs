// Stand-in for Kashier's webhook signing: the x-kashier-signature header that Kashier puts on the
// webhook it posts to the program (POST /api/payment/webhook), computed exactly as
// api.Helpers.SignatureValidator checks it:
//   - the body is read the way the program's controller reads it (System.Text.Json, web defaults:
//     case-insensitive names, numbers allowed in strings) into WebHookRequest.WebHookDataDto;
//   - data.signatureKeys is sorted with StringComparer.OrdinalIgnoreCase; a key that names no
//     property of WebHookDataDto (ignoring case), or whose property value is null, is skipped;
//   - each value is the property's ToString() (current culture, as in the program's process): a
//     DateTime as ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ"), a missing creationDate
//     as DateTime.MinValue and a missing amount as 0, an object property as its type's name, the
//     "platform" value as JsonElement.ToString();
//   - "key=" + Uri.EscapeDataString(value), the key as written in signatureKeys, joined with '&';
//   - HMAC-SHA256 keyed with the UTF-8 bytes of the api key (PaymentSettings ApiKey or TestApiKey,
//     the api-key header, not the secret key), as lowercase hex.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Stubs.Kashier;

public sealed partial class KashierStandIn
{
    private enum Kind { String, DateTime, Decimal, Object, Element }

    // The properties of api.Dtos.Payment.WebHookRequest.WebHookDataDto, with what ToString() of
    // each gives once the body is deserialized.
    private static readonly Dictionary<string, (Kind Kind, string? TypeName)> DataProperties =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["MerchantOrderId"] = (Kind.String, null),
            ["KashierOrderId"] = (Kind.String, null),
            ["OrderReference"] = (Kind.String, null),
            ["TransactionId"] = (Kind.String, null),
            ["Status"] = (Kind.String, null),
            ["Method"] = (Kind.String, null),
            ["CreationDate"] = (Kind.DateTime, null),
            ["Amount"] = (Kind.Decimal, null),
            ["Currency"] = (Kind.String, null),
            ["Card"] = (Kind.Object, "api.Dtos.Payment.WebHookRequest+CardDto"),
            ["MetaData"] = (Kind.Object, "api.Dtos.Payment.WebHookRequest+MetaDataDto"),
            ["SourceOfFunds"] = (Kind.Object, "api.Dtos.Payment.WebHookRequest+SourceOfFundsDto"),
            ["TransactionResponseCode"] = (Kind.String, null),
            ["TransactionResponseMessage"] = (Kind.Object, "api.Dtos.Payment.WebHookRequest+TransactionResponseMessageDto"),
            ["Channel"] = (Kind.String, null),
            ["MerchantDetails"] = (Kind.Object, "api.Dtos.Payment.WebHookRequest+MerchantDetailsDto"),
            ["SignatureKeys"] = (Kind.Object, "System.Collections.Generic.List`1[System.String]"),
            ["Platform"] = (Kind.Element, null),
        };

    /// <summary>
    /// The x-kashier-signature for a webhook body (the whole JSON posted to /api/payment/webhook,
    /// {"event": ..., "data": {..., "signatureKeys": [...]}}) under the given api key.
    /// </summary>
    public static string Sign(string webhookJson, string apiKey)
    {
        using var document = JsonDocument.Parse(webhookJson);
        if (document.RootElement.ValueKind != JsonValueKind.Object)
            throw new FormatException("The webhook body is not a JSON object.");
        var data = Member(document.RootElement, "data");
        if (data is not { ValueKind: JsonValueKind.Object } d)
            throw new FormatException("Missing data in webhook request.");

        var keys = Member(d, "signatureKeys") is { ValueKind: JsonValueKind.Array } k
            ? k.EnumerateArray().Select(e => e.ValueKind == JsonValueKind.String
                ? e.GetString()!
                : throw new FormatException("signatureKeys holds a value that is not a string.")).ToList()
            : null;
        if (keys == null || keys.Count == 0)
            throw new FormatException("Missing or empty signatureKeys in webhook request.");

        var pairs = new List<string>();
        foreach (var key in keys.OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
        {
            if (!DataProperties.TryGetValue(key, out var property)) continue;
            var value = ValueText(Member(d, key), property.Kind, property.TypeName, key);
            if (value == null) continue;
            pairs.Add($"{key}={Uri.EscapeDataString(value)}");
        }

        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(apiKey));
        var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(string.Join("&", pairs)));
        return Convert.ToHexStringLower(hash);
    }

    // The property's ToString() after deserialization, or null when the property would be null.
    private static string? ValueText(JsonElement? element, Kind kind, string? typeName, string key)
    {
        var present = element is { } e && e.ValueKind != JsonValueKind.Null;
        switch (kind)
        {
            case Kind.String:
                if (!present) return null;
                return element!.Value.ValueKind == JsonValueKind.String
                    ? element.Value.GetString()
                    : throw new FormatException($"'{key}' is not a string: the program would refuse the body.");

            case Kind.DateTime:
                // A non-nullable DateTime: missing means MinValue, JSON null is refused.
                DateTime date = default;
                if (element is { } de && (de.ValueKind != JsonValueKind.String || !de.TryGetDateTime(out date)))
                    throw new FormatException($"'{key}' is not an ISO 8601 date: the program would refuse the body.");
                return date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

            case Kind.Decimal:
                // A non-nullable decimal: missing means 0; web defaults also read it from a string.
                decimal amount = 0;
                if (element is { } ae)
                {
                    var ok = ae.ValueKind switch
                    {
                        JsonValueKind.Number => ae.TryGetDecimal(out amount),
                        JsonValueKind.String => decimal.TryParse(ae.GetString(), NumberStyles.Float,
                            CultureInfo.InvariantCulture, out amount),
                        _ => false,
                    };
                    if (!ok) throw new FormatException($"'{key}' is not a number: the program would refuse the body.");
                }
                return amount.ToString();

            case Kind.Object:
                if (!present) return null;
                var expected = key.Equals("SignatureKeys", StringComparison.OrdinalIgnoreCase)
                    ? JsonValueKind.Array : JsonValueKind.Object;
                return element!.Value.ValueKind == expected
                    ? typeName
                    : throw new FormatException($"'{key}' has the wrong JSON shape: the program would refuse the body.");

            default: // object? Platform: a JsonElement
                return present ? element!.Value.ToString() : null;
        }
    }

    // A member of a JSON object matched ignoring case; the last one wins, as when deserializing.
    private static JsonElement? Member(JsonElement obj, string name)
    {
        JsonElement? found = null;
        foreach (var p in obj.EnumerateObject())
            if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) found = p.Value;
        return found;
    }
}
