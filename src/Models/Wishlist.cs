namespace api.Models;

/// <summary>
/// A wishlist entry for a unit, owned either by a ClientId or by a SessionId.
/// </summary>
public class Wishlist
{
    public int WishlistId { get; set; }
    public int? ClientId { get; set; }
    public string? SessionId { get; set; }
    public int UnitId { get; set; }
    /// <summary>
    /// Set from the local clock when the object is constructed, unless a loaded value replaces it.
    /// </summary>
    public DateTime AddedDate { get; set; } = DateTime.Now;
    public Item Item { get; set; }
}
