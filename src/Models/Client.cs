namespace api.Models;

/// <summary>
/// The writable client account; ClientInfo is its read view.
/// </summary>
public class Client
{
    public int ClientId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
    public string Password { get; set; } = string.Empty;
    public string? VerificationCode { get; set; }
    public bool IsEmailVerified { get; set; }
    public bool HasAccountReport { get; set; }
    public int PriceId { get; set; }
    public string Uuid { get; set; } = string.Empty;
}
