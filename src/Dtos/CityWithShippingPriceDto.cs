/*
 * Pairs a city with optional state and country names and a nullable shipping price.
 */
namespace api.Dtos
{
    public class CityWithShippingPriceDto
    {
        public int CityId { get; set; }
        public string CityName { get; set; }
        public string? StateName { get; set; }
        public string? CountryName { get; set; }
        public decimal? Price { get; set; }
    }
}
