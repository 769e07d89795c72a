/*
 * Returns a country's id, name and code.
 */
namespace api.Dtos
{
    public class CountryDto
    {
        public int CountryId { get; set; }
        public string CountryName { get; set; }
        public string CountryCode { get; set; }
    }
}
