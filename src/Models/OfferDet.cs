/*
 * One line of an Offer, with a nullable TypeId and an Item reference. It holds up to three
 * quantity tiers, each with a price id, a free quantity and a percent, plus a limited-quantity
 * option. Offer is JsonIgnore, so a serialized line does not lead back to the Offer whose
 * OfferDets list holds it. Item is still serialized, and Item hides its own OfferDet reference.
 */
using System.Text.Json.Serialization;

namespace api.Models;

public class OfferDet
{
    public int Id { get; set; }
    public int TypeMoverId { get; set; }
    public int? TypeId { get; set; }
    public byte? UseLimitedQty { get; set; }
    public decimal? LimitedQty { get; set; }
    public decimal? OverQty { get; set; }
    public int? OverPriceId { get; set; }
    public byte? IsFixedPrice { get; set; }
    public decimal? OverFreeQty { get; set; }
    public decimal? OverPer { get; set; }
    public byte? ForbidUsePowers { get; set; }
    public decimal? OverQty2 { get; set; }
    public int? OverPriceId2 { get; set; }
    public decimal? OverFreeQty2 { get; set; }
    public decimal? OverPer2 { get; set; }
    public decimal? OverQty3 { get; set; }
    public int? OverPriceId3 { get; set; }
    public decimal? OverFreeQty3 { get; set; }
    public decimal? OverPer3 { get; set; }

    [JsonIgnore]
    public Offer Offer { get; set; }
    public Item Item { get; set; }
}
