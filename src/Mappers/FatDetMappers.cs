/*
 * Copies a FatDet row field by field into FatDetDto and attaches an ItemDto the caller has already
 * mapped, so item prices and images are not resolved here.
 */
using api.Dtos.FatDet;
using api.Dtos.Item;
using api.Models;

namespace api.Mappers
{
    public static class FatDetMappers
    {
        /// <summary>
        /// No amount is recomputed: quantities, the three discount percent and value pairs,
        /// additions, net values and tax-inclusive figures are all copied as stored. itemDto is
        /// attached exactly as it is given.
        /// </summary>
        public static FatDetDto ToDto(this FatDet fatDet, ItemDto itemDto)
        {
            return new FatDetDto
            {
                FatDetId = fatDet.FatDetId,
                OperId = fatDet.OperId,
                UnitId = fatDet.UnitId,
                UnitConvert = fatDet.UnitConvert,
                FatItemNo = fatDet.FatItemNo,
                FatQty = fatDet.FatQty,
                ModiFatQty = fatDet.ModiFatQty,
                DoneFatQty = fatDet.DoneFatQty,
                FatPrice = fatDet.FatPrice,
                FatDiscPer = fatDet.FatDiscPer,
                FatDiscValue = fatDet.FatDiscValue,
                FatDiscPer2 = fatDet.FatDiscPer2,
                FatDiscValue2 = fatDet.FatDiscValue2,
                FatDiscPer3 = fatDet.FatDiscPer3,
                FatDiscValue3 = fatDet.FatDiscValue3,
                FatAddPer = fatDet.FatAddPer,
                FatAddValue = fatDet.FatAddValue,
                FatAddPriceValue = fatDet.FatAddPriceValue,
                FatDiscPrice = fatDet.FatDiscPrice,
                FatNetPrice = fatDet.FatNetPrice,
                FatValue = fatDet.FatValue,
                FatNetValue = fatDet.FatNetValue,
                Profit = fatDet.Profit,
                FreeQty = fatDet.FreeQty,
                Notes = fatDet.Notes,

                FatPriceWithTax = fatDet.FatPriceWithTax,
                FatDiscValueWithTax = fatDet.FatDiscValueWithTax,
                FatValueWithTax = fatDet.FatValueWithTax,

                ItemDto = itemDto,
            };
        }
    }
}
