/*
 * A quantity row for a TypeId in one store, linked by StorId and Stor, with an optional ItemId and
 * nullable CurrentQuantity and NoInQuantity.
 */
namespace api.Models;

public partial class TypeQuantity
{
    public int QuantityId { get; set; }
    public int TypeId { get; set; }
    public int? ItemId { get; set; }
    public int StorId { get; set; }
    public decimal? CurrentQuantity { get; set; }
    public decimal? NoInQuantity { get; set; }
    public Item Item { get; set; }
    public Stor Stor { get; set; }
}
