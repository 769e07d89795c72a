namespace api.Models;

/// <summary>
/// City within a State, with its addresses.
/// </summary>
public class City
{
    // Primary Key for the City
    public int CityId { get; set; }
    public string? CityName { get; set; }

    // Foreign Key to State
    public int StateId { get; set; }

    // Navigation property to State
    public State State { get; set; }

    // Links to all addresses in this city.
    public ICollection<Address> Addresses { get; set; } = new List<Address>();

    // One-to-one shipping price of the city.
    public ShippingPrice? ShippingPrice { get; set; }
}
