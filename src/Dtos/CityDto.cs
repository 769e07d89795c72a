/*
 * Returns a city's id and name without any parent location data.
 */
namespace api.Dtos
{
    public class CityDto
    {
        public int CityId { get; set; }
        public string CityName { get; set; }

    }
}
