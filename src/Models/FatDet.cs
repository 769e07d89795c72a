/*
 * One detail line of an OperHead, holding quantity, price, up to three discount percent and value
 * pairs, an add percent and value, and net and tax-inclusive amounts, all nullable. The class
 * stores these numbers as given and derives none of them from the others. OperHead is JsonIgnore,
 * so serializing a line does not walk back to the head whose FatDets list holds it. Item stays
 * serialized, and Item.FatDets is ignored on the other side.
 */
using System.Text.Json.Serialization;

namespace api.Models;

public class FatDet
{
    public int FatDetId { get; set; }
    public int? OperId { get; set; }
    public int? UnitId { get; set; }
    public decimal? UnitConvert { get; set; }
    public int? FatItemNo { get; set; }
    public decimal? FatQty { get; set; }
    public decimal? ModiFatQty { get; set; }
    public decimal? DoneFatQty { get; set; }
    public decimal? FatPrice { get; set; }
    public decimal? FatDiscPer { get; set; }
    public decimal? FatDiscValue { get; set; }
    public decimal? FatDiscPer2 { get; set; }
    public decimal? FatDiscValue2 { get; set; }
    public decimal? FatDiscPer3 { get; set; }
    public decimal? FatDiscValue3 { get; set; }
    public decimal? FatAddPer { get; set; }
    public decimal? FatAddValue { get; set; }
    public decimal? FatAddPriceValue { get; set; }
    public decimal? FatDiscPrice { get; set; }
    public decimal? FatNetPrice { get; set; }
    public decimal? FatValue { get; set; }
    public decimal? FatNetValue { get; set; }
    public decimal? Profit { get; set; }
    public decimal? FreeQty { get; set; }
    public string? Notes { get; set; }
    public decimal? FatPriceWithTax { get; set; }
    public decimal? FatDiscValueWithTax { get; set; }
    public decimal? FatValueWithTax { get; set; }

    [JsonIgnore]
    public OperHead OperHead { get; set; }

    public Item Item { get; set; }
}
