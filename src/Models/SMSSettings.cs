namespace api.Models;

/// <summary>
/// Credentials, sender id and an on/off flag for SMS verification.
/// </summary>
public class SMSSettings
{
    public int Id { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string SenderId { get; set; }
    public bool UseSmsVerification { get; set; }
}
