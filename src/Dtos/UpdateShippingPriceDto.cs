/*
 * Sets a city's shipping price by its city id.
 */
namespace api.Dtos
{
    public class UpdateShippingPriceDto
    {
        public int CityId { get; set; }
        public decimal Price { get; set; }
    }
}
