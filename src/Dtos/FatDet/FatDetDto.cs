/*
 * One detail line of an operation, tied to its head through OperId. It carries quantities, the
 * price, up to three discount levels, an add value, tax-inclusive figures and the nested ItemDto.
 * Every numeric field is nullable, so a consumer must treat null as "not supplied" rather than
 * zero. Nothing here computes one field from the others.
 */
using api.Dtos.Item;

namespace api.Dtos.FatDet
{
    public class FatDetDto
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
        /// <summary>
        /// Unlike the numeric fields, Notes has no nullable marker and no default, so it stays null
        /// until assigned.
        /// </summary>
        public string Notes { get; set; }
        public decimal? FatPriceWithTax { get; set; }
        public decimal? FatDiscValueWithTax { get; set; }
        public decimal? FatValueWithTax { get; set; }
        public ItemDto ItemDto { get; set; }  // The item in the order
    }
}
