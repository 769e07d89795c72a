namespace api.Models;

/// <summary>
/// A named price class with an optional DiscPer value.
/// </summary>
public class PriceClass
{
    public long PriceId { get; set; }
    public string? PriceName { get; set; }
    public decimal? DiscPer { get; set; }
}
