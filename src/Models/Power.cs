/*
 * Describes a permission that users receive through UserPower rows.
 */
using System.Text.Json.Serialization;

namespace api.Models;

public class Power
{
    public int PowerId { get; set; }
    public string? PowerName { get; set; }
    public string? EngPowerName { get; set; }
    public string? PowerCode { get; set; }
    public string? DefState { get; set; }

    /// <summary>
    /// Ignored in JSON, which stops the User, UserPower, Power chain from looping back.
    /// </summary>
    [JsonIgnore]
    public ICollection<UserPower> UserPowers { get; set; } = new List<UserPower>();
}
