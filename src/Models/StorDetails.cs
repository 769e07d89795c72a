namespace api.Models;

/// <summary>
/// Extra state for a store, linked by StorId, with an IsStopped flag.
/// </summary>
public class StorDetails
{
    public int StorDetailId { get; set; }
    public int StorId { get; set; }
    public bool IsStopped { get; set; }
}
