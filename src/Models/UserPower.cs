using System.Text.Json.Serialization;

namespace api.Models;

/// <summary>
/// Links one User to one Power and records a PowerState for that pair.
/// </summary>
public class UserPower
{
    public int Id { get; set; }
    public int PowerId { get; set; }
    public int UserId { get; set; }
    public string? PowerState { get; set; }

    // Navigation properties:
    [JsonIgnore]
    public User? User { get; set; }
    public Power? Power { get; set; }
}
