/*
 * Returns a region's id and name without its parent city.
 */
namespace api.Dtos
{
    public class RegionDto
    {
        public int RegionId { get; set; }
        public string RegionName { get; set; }

    }
}
