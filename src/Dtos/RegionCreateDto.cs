/*
 * Carries the city id and name needed to create a region.
 */
using System.ComponentModel.DataAnnotations;

namespace api.Dtos
{
    public class RegionCreateDto
    {
        public int CityId { get; set; }

        public string RegionName { get; set; }
    }
}
