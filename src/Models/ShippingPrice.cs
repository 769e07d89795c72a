namespace api.Models;

/// <summary>
/// A shipping price for an optional city; both the city and the price can be null.
/// </summary>
public class ShippingPrice
{
    public int Id { get; set; }

    public int? CityId { get; set; }
    public City? City { get; set; }

    public decimal? Price { get; set; }
}
