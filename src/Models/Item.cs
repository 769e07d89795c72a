using System.Text.Json.Serialization;

namespace api.Models;

/// <summary>
/// Item unit row; UnitId is the only non-nullable id, and ItemId may be null.
/// </summary>
public class Item
{
    public int UnitId { get; set; }
    public int? TypeId { get; set; }
    public int? ItemId { get; set; }
    public string ItemCode { get; set; }
    public string ItemName { get; set; }
    public string UnitBarcode { get; set; }
    public decimal? GenLowOutPer { get; set; }
    /// <summary>
    /// OutPrice is required; prices 2 to 8 are nullable, each with its own LowOutPer.
    /// </summary>
    public decimal OutPrice { get; set; }
    public decimal? LowOutPer { get; set; }
    public decimal? OutPrice2 { get; set; }
    public decimal? LowOutPer2 { get; set; }
    public decimal? OutPrice3 { get; set; }
    public decimal? LowOutPer3 { get; set; }
    public decimal? OutPrice4 { get; set; }
    public decimal? LowOutPer4 { get; set; }
    public decimal? OutPrice5 { get; set; }
    public decimal? LowOutPer5 { get; set; }
    public decimal? OutPrice6 { get; set; }
    public decimal? LowOutPer6 { get; set; }
    public decimal? OutPrice7 { get; set; }
    public decimal? LowOutPer7 { get; set; }
    public decimal? OutPrice8 { get; set; }
    public decimal? LowOutPer8 { get; set; }
    public decimal? MarPrice { get; set; }
    public decimal? DefOverPrice { get; set; }
    public decimal? AvPrice { get; set; }
    public decimal? LaPrice { get; set; }
    /// <summary>
    /// UnitConvert may be null; a caller multiplying by it must choose a fallback.
    /// </summary>
    public decimal? UnitConvert { get; set; }
    public string UnitName { get; set; }
    public decimal TaxPer { get; set; }
    public string Notes { get; set; }

    public int? ColorId { get; set; }
    public Color Color { get; set; }

    public int? SizeId { get; set; }
    public Size Size { get; set; }

    public int? GroupId { get; set; }
    public Group Group { get; set; }

    public int? KindId { get; set; }
    public Kind Kind { get; set; }
    public UnitDetails UnitDetails { get; set; }
    public TypeDetails TypeDetails { get; set; }

    /// <summary>
    /// Ignored in JSON to stop the Item and OfferDet cycle.
    /// </summary>
    [JsonIgnore]
    public OfferDet OfferDet { get; set; }
    /// <summary>
    /// Lists start empty so serialization always gives arrays.
    /// </summary>
    public List<TypeQuantity> TypeQuantities { get; set; } =
        new List<TypeQuantity>();
    public List<ItemPropertyValue> PropertiesValues { get; set; } =
        new List<ItemPropertyValue>();
    /// <summary>
    /// Ignored in JSON: FatDet.Item points back here, so a new order's lines would serialize
    /// each other endlessly.
    /// </summary>
    [JsonIgnore]
    public List<FatDet> FatDets { get; set; } = new List<FatDet>();
}
