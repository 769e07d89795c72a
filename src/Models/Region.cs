namespace api.Models;

/// <summary>
/// A region that belongs to one city through CityId and the City navigation.
/// </summary>
public class Region
{
    public int RegionId { get; set; }
    public int CityId { get; set; }
    public string? RegionName { get; set; }
    public City City { get; set; }
}
