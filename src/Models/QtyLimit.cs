namespace api.Models;

/// <summary>
/// Stores a quantity limit for a TypeId: a required DiffQty and an optional MaxQty.
/// </summary>
public class QtyLimit
{
    public int Id { get; set; }

    public int TypeId { get; set; }

    public decimal DiffQty { get; set; }

    public decimal? MaxQty { get; set; }

}
