/*
 * Works out an item's discount from the offer that covers the item's type, and fills in the
 * tax-inclusive price and net price on item DTOs. The three PutItemDiscount overloads do the same
 * calculation for different DTO types. Each one reads the discount through GetDiscountByTypeId,
 * which checks the offer's date range against today's yyyyMMdd number.
 */
using api.Dtos.Item;
using api.Helpers;
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;

namespace api.Repositories
{
    public class ItemDiscountService : IItemDiscountService
    {

        private AppDbContext _context;

        public ItemDiscountService(AppDbContext context)
        {
            _context = context;
        }

        public async Task<decimal?> GetItemDiscount(Item item)
        {
            // A null TypeId is looked up as type 0.
            return await GetDiscountByTypeId(item.TypeId ?? 0);
        }

        public async Task<ItemDto> PutItemDiscount(ItemDto item)
        {

            var discount = await GetDiscountByTypeId(item.TypeId ?? 0);

            item.DiscountPer = discount;
            // Example: Price 100 with TaxPer 15 gives PriceWithTax 115. A discount of 10 then
            // gives NetPrice 103.5. Tax is applied before the discount.
            item.PriceWithTax = item.Price * (1 + (item.TaxPer ?? 0) / 100);
            // With no valid discount, DiscountPer is null while NetPrice equals PriceWithTax,
            // because the null is treated as 0 here.
            item.NetPrice = (item.PriceWithTax * (1 - (discount ?? 0) / 100));
            
            return item;
        }

        public async Task<ItemDetailsDto> PutItemDiscount(ItemDetailsDto item)
        {

            var discount = await GetDiscountByTypeId(item.TypeId ?? 0);

            item.DiscountPer = discount;
            item.PriceWithTax = item.Price * (1 + (item.TaxPer ?? 0) / 100);
            item.NetPrice = (item.PriceWithTax * (1 - (discount ?? 0) / 100));
            return item;
        }

        public async Task<ItemVariantDto> PutItemDiscount(ItemVariantDto item)
        {

            var discount = await GetDiscountByTypeId(item.TypeId ?? 0);

            item.DiscountPer = discount;
            item.PriceWithTax = item.Price * (1 + (item.TaxPer ?? 0) / 100);
            item.NetPrice = (item.PriceWithTax * (1 - (discount ?? 0) / 100));
            return item;
        }


        private async Task<decimal?> GetDiscountByTypeId(int typeId)
        {
            // Today is taken in UTC as a yyyyMMdd number so it can be compared with the offer's
            // integer start and end dates.
            int now = DateTimeHelper.ToIntFromDate(DateTime.UtcNow);

            // The offer is the one that holds this type's line.
            var offer = await _context.Offers
                .FirstOrDefaultAsync(o => o.OfferDets.Any(od => od.TypeId == typeId));
            
            // Both bounds are inclusive, and a missing bound leaves that side open.
            var offerIsValid = offer != null &&
                         (!offer.IntOverStartDate.HasValue || offer.IntOverStartDate.Value <= now) &&
                         (!offer.IntOverEndDate.HasValue || offer.IntOverEndDate.Value >= now);
            Console.WriteLine($"Check offer for discount: {offerIsValid}");
            if (!offerIsValid) 
                return null;

            // The discount line must match both the type and the chosen offer, through TypeMoverId
            // equal to the offer's GenFileId.
            var offerDet = await _context.OfferDets
                        .Where(od => od.TypeId == typeId && od.TypeMoverId == offer.GenFileId)
                        .FirstOrDefaultAsync();

            // Null means the offer is valid but has no matching line.
            return offerDet?.OverPer;
        }
    }
}
