namespace api.Models;

/// <summary>
/// Cart line owned either by a logged-in ClientId or by a guest SessionId.
/// </summary>
public class Cart
{
    public int CartId { get; set; }
    public int? ClientId { get; set; }
    public string? SessionId { get; set; }
    public int UnitId { get; set; }
    public decimal Quantity { get; set; }
    public DateTime AddedDate { get; set; } = DateTime.Now;
    public Item Item { get; set; }
}
