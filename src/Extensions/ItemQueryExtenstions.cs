/*
 * Builds the storefront item query. MarketFilters drops stopped units and items with neither an
 * active group nor an active kind, then picks which unit size to show. It can also hide
 * out-of-stock items by routing through IncludeQuantity, which computes the available stock per
 * item in display units.
 */
using api.Dtos.Item;
using api.Models;

namespace api.Extensions
{
    public static class ItemQueryExtenstions
    {
        public static IQueryable<Item> MarketFilters(
            this IQueryable<Item> query,
            int displayUnitType,
            bool hideUnavailableItems,
            decimal outerQuantity = 0)
        {
            query = query.Where(i => i.UnitDetails.IsStopped != true);
            query = query.Where(i => i.Group != null && i.Group.GroupDetails.IsStopped != true ||
            i.Kind != null && i.Kind.KindDetails.IsStopped != true);
            // 1 keeps only base units (UnitConvert 1), 2 keeps the largest unit of each type, and
            // any other value applies no unit filter.
            if (displayUnitType == 1)
            {
                query = query.Where(i => i.UnitConvert == 1);

            }
            else if (displayUnitType == 2)
            {
                query = query.Where(i => i.UnitConvert == AppDbContext.GetMaxUnitConvertByTypeId(i.TypeId ?? 0));
            }
            // Projects to ItemWithQuantity to filter on stock, then maps back to Item so the
            // caller still gets an Item query.
            if (hideUnavailableItems)
            {
                var itemQuery = query.IncludeQuantity(outerQuantity);
                itemQuery = itemQuery.Where(i => i.Quantity > 0);
                query = itemQuery.Select(i => i.Item);
            }
            return query;
        }

        public static IQueryable<ItemWithQuantity> IncludeQuantity(
            this IQueryable<Item> query,
            decimal outerQuantity = 0
            )
        {
            // Stock is CurrentQuantity summed over stores that are not stopped (a store without
            // StorDetails counts), minus the API-reserved quantity and outerQuantity, all divided
            // by UnitConvert; e.g. 120 in stock, 20 reserved, UnitConvert 12 gives about 8.33; a
            // null result becomes 0.
            var itemQuery = query.Select(i => new ItemWithQuantity
            {
                Item = i,
                Quantity =
                    ((i.TypeQuantities
                    .Where(tq => tq.Stor != null && (tq.Stor.StorDetails == null || tq.Stor.StorDetails.IsStopped != true))
                    .Sum(tq => tq.CurrentQuantity) / i.UnitConvert) -
                    (AppDbContext.GetTotalApiReservedQtyByTypeId(i.TypeId ?? 0) / i.UnitConvert) - outerQuantity / i.UnitConvert ?? 0)
            });
            return itemQuery;
        }
    }
}
