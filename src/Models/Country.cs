/*
 * A country with an optional name and code that lists its States and Addresses; both collections
 * start as empty lists.
 */
namespace api.Models
{
    public class Country
    {
        public int CountryId { get; set; }
        public string? CountryName { get; set; }
        public string? CountryCode { get; set; }

        public ICollection<State> States { get; set; } = new List<State>();
        public ICollection<Address> Addresses { get; set; } = new List<Address>();
    }
}
