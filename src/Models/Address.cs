namespace api.Models;

/// <summary>
/// A delivery address of a client, placed in a country, state and city.
/// </summary>
public class Address
{
    public int AddressId { get; set; }
    public int ClientId { get; set; }
    public string FullName { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public int CountryId { get; set; }
    public Country Country { get; set; }
    public int StateId { get; set; }
    public State State { get; set; }
    public int CityId { get; set; }
    public City City { get; set; }
    public string StreetAddress { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public bool IsDefault { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? UpdatedAt { get; set; }
}
