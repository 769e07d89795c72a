/*
 * Holds payment gateway credentials: a live key pair, a test key pair, an IsLive flag and a
 * merchant id.
 */
using System.Text.Json.Serialization;

namespace api.Models;

public class PaymentSettings
{
    /// <summary>
    /// JsonIgnore keeps the database id out of serialized output.
    /// </summary>
    [JsonIgnore]
    public int Id { get; set; }

    public string? ApiKey { get; set; }

    public string? SecretKey { get; set; }

    public string? TestApiKey { get; set; }
    public string? TestSecretKey { get; set; }

    public bool IsLive { get; set; }

    public string MerchantId { get; set; } = string.Empty;
}
