namespace api.Models;

/// <summary>
/// State within a Country, with child cities.
/// </summary>
public class State
{
    // Primary Key
    public int StateId { get; set; }

    /// <summary>
    /// Name and code are optional.
    /// </summary>
    public string? StateName { get; set; }

    public string? StateCode { get; set; }

    // Foreign Key to Country
    public int CountryId { get; set; }

    // Navigation property to Country
    public Country Country { get; set; }

    // One State can have many cities.
    public ICollection<City> Cities { get; set; } = new List<City>();

    // Navigation property to Addresses
    public ICollection<Address>? Addresses { get; set; }
}
