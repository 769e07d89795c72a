/*
 * A state within a Country, by CountryId, with an optional name and code and lists of its Cities
 * and Addresses that start empty.
 */
namespace api.Models;

public class State
{
    public int StateId { get; set; }
    public string? StateName { get; set; }

    public string? StateCode { get; set; }

    public int CountryId { get; set; }
    public Country Country { get; set; }

    public ICollection<City> Cities { get; set; } = new List<City>();
    public ICollection<Address> Addresses { get; set; } = new List<Address>();
}
