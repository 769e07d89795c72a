/*
 * Serves item listings, stock checks and unit and type detail edits over an Entity Framework Core
 * context, and reads a second context for reserved stock when a setting enables it. The paged
 * listing builds raw SQL from the query and filter objects. It then loads unit details, type
 * details and type quantities for that page in batched queries and attaches them to the items
 * before mapping. The other listings compose LINQ queries through ApplyItemFiltersAsync, which
 * applies stopped-flag and display-unit rules like those in the raw SQL. GetItemsAsync,
 * GetBestSellersItemsAsync, GetSalesItems and CheckItemInStock read the web user's powers, and
 * they derive available quantity as stock minus reservations, divided by the item's unit
 * conversion.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using api.Data;
using api.Dtos;
using api.Dtos.Item;
using api.Interfaces;
using api.Models;

namespace api.Repositories;

public class ItemsRepository : IItemsRepository
{
    private readonly AppDbContext _context;
    /// <summary>
    /// Used only by CheckItemInStock, and only when the use_outer_db setting is true.
    /// </summary>
    private readonly OuterDbContext _outerContext;
    /// <summary>
    /// Supplies the display_unit_type and use_outer_db settings.
    /// </summary>
    private readonly ISettingService _settingService;
    private readonly IUserService _userService;
    private readonly IItemMapper _itemMapper;

    public ItemsRepository(AppDbContext context, OuterDbContext outerContext, ISettingService settingService, IUserService userService, IItemMapper itemMapper)
    {
        _context = context;
        _outerContext = outerContext;
        _settingService = settingService;
        _userService = userService;
        _itemMapper = itemMapper;
    }
    /// <summary>
    /// Returns one page of items plus the total count for the same filters, both built from one
    /// shared set of joins, WHERE conditions and parameters.
    /// </summary>
    public async Task<PaginatedList<ItemDto>> GetItemsAsync(ItemsQueryObject query, FiltersQueryObject? filters = null)
    {
        // A page size of zero or less falls back to 20. For PageNumber 3 and size 20, skipNumber
        // is 40 and the CTE window keeps RowNum 41 to 60.
        int pageSize = query.PageSize > 0 ? query.PageSize : 20;
        int skipNumber = (query.PageNumber - 1) * pageSize;

        // Build WHERE conditions
        var whereConditions = new List<string>();
        var joins = new List<string>();
        // Values bound as parameters. A condition refers to one as {n}, where n is its index in
        // this list, and FromSqlRaw turns each into a DbParameter.
        var sqlParameters = new List<object>();

        if (!String.IsNullOrWhiteSpace(query.SearchQuery))
        {
            // Every space-separated word must appear in the name. "red cup" becomes (i.item_name
            // LIKE {0} AND i.item_name LIKE {1}) with parameters %red% and %cup%.
            var searchTerms = query.SearchQuery.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var searchConditions = searchTerms.Select(term =>
            {
                // The term is added first, so Count - 1 is this term's own index.
                sqlParameters.Add("%" + term + "%");
                return "i.item_name LIKE {" + (sqlParameters.Count - 1) + "}";
            }).ToList();
            whereConditions.Add("(" + string.Join(" AND ", searchConditions) + ")");
        }

        // Keeps an item only if it has a nonzero group_id whose group details are not stopped, or
        // a nonzero kind_id whose kind details are not stopped. ISNULL makes a missing details row
        // from the left joins count as not stopped.
        whereConditions.Add("((i.group_id!=0 and ISNULL(gd.is_stopped,0)=0) or (i.kind_id!=0 and ISNULL(kd.is_stopped,0)=0))");

        // The unit-level stopped flag is filtered only when stopped items are not requested.
        if (!query.IncludeStoppedItems)
        {
            whereConditions.Add("ISNULL(ud.is_stopped,0)=0");
        }

        if (query.KindId.HasValue)
            whereConditions.Add($"i.kind_id = {query.KindId.Value}");

        if (query.GroupId.HasValue)
            whereConditions.Add($"i.group_id = {query.GroupId.Value}");

        if (query.TypeId.HasValue)
            whereConditions.Add($"i.type_id = {query.TypeId.Value}");

        if (query.ItemId.HasValue)
            whereConditions.Add($"i.item_id = {query.ItemId.Value}");

        // Invariant culture keeps a decimal point in the SQL text, so 12.5 is written as 12.5
        // whatever the server culture.
        if (query.MinPrice.HasValue)
            whereConditions.Add($"i.out_price >= {query.MinPrice.Value.ToString(CultureInfo.InvariantCulture)}");

        if (query.MaxPrice.HasValue)
            whereConditions.Add($"i.out_price <= {query.MaxPrice.Value.ToString(CultureInfo.InvariantCulture)}");

        if (query.IsAvailable.HasValue)
        {
            if (query.IsAvailable.Value)
            {
                // Availability is judged from a database function's total stock for the item's
                // type: above zero means available, zero or below means not.
                whereConditions.Add($"dbo.GetTotalQtyInStockByTypeId(i.[type_id])>0");
            }
            else
            {
                whereConditions.Add($"dbo.GetTotalQtyInStockByTypeId(i.[type_id])<=0");
            }
        }

        // The Count check keeps an empty list from producing IN ().
        if (filters != null && filters.Colors.Count > 0)
            whereConditions.Add($"i.color_id IN ({string.Join(", ", filters.Colors)})");

        if (filters != null && filters.Sizes.Count > 0)
            whereConditions.Add($"i.size_id IN ({string.Join(", ", filters.Sizes)})");

        // Setting 1 shows only rows whose unit_convert is 1. Setting 2 shows only the unit with
        // the type's largest conversion. Null or any other value shows all units.
        int? displayUnitType = await _settingService.GetIntAsync("display_unit_type");
        if (displayUnitType == 1)
        {
            whereConditions.Add("i.unit_convert=1");
        }
        else if (displayUnitType == 2)
        {
            whereConditions.Add($"dbo.GetMaxUnitConvertByTypeId(i.[type_id]) = i.[unit_convert]");
        }

        var propConditions = new List<string>();

        if (filters != null && filters.Properties.Count > 0)
        {
            for (int index = 0; index < filters.Properties.Count; index++)
            {
                // Each property filter gets its own inner join aliased fp0, fp1 and so on, so an
                // item needs a value row for every requested group property. The option and value
                // tests are then ORed, so one match among them is enough. A filter with neither
                // option nor value adds only the join.
                var join = filters.Properties[index];
                var alias = $"fp{index}";

                joins.Add($@"
                INNER JOIN api2_items_properties_values {alias}
                    ON {alias}.type_id = i.type_id
                    AND {alias}.group_property_id = {join.GroupPropertyId}");

                if (join.OptionId.HasValue)
                {
                    propConditions.Add($"{alias}.option_id = {join.OptionId.Value}");
                }
                else if (!string.IsNullOrWhiteSpace(join.Value))
                {
                    // The tripled braces emit a literal {n}. The index is read before the Add, so
                    // it equals the position of the parameter added next.
                    propConditions.Add($"{alias}.value = {{{sqlParameters.Count}}}");
                    sqlParameters.Add(join.Value);
                }

            }

            if (propConditions.Count > 0)
                whereConditions.Add($"({string.Join(" OR ", propConditions)})");
        }

        // The group/kind condition is always added, so a WHERE clause is always emitted here.
        string whereClause = whereConditions.Count > 0 ? $"WHERE {string.Join(" AND ", whereConditions)}" : "";

        // ✅ Define Allowed Sorting Properties
        var sortField = query.SortBy.ToLower();
        var sortOrder = query.IsDescending ? "DESC" : "ASC";
        // Only these names are placed into ORDER BY. Any other SortBy keeps the default item_id
        // ordering in the requested direction.
        var allowedSortFields = new[] { "unit_id", "type_id", "item_id", "item_name", "out_price" };
        // The trailing columns break ties, so ROW_NUMBER stays consistent from page to page.
        var orderByClause = $"i.item_id {sortOrder}, i.type_id, i.unit_id";

        if (allowedSortFields.Contains(sortField))
        {
            if (sortField == "type_id")
            {
                orderByClause = $"i.type_id {sortOrder}, i.unit_id";
            }
            else if (sortField == "unit_id")
            {
                orderByClause = $"i.unit_id {sortOrder}";
            }
            else
            {
                // For example, out_price descending gives "i.out_price DESC, i.item_id, i.type_id,
                // i.unit_id".
                orderByClause = $"i.{sortField} {sortOrder}, i.item_id, i.type_id, i.unit_id";
            }

        }

        // Construct the final SQL Query
        var finalSqlQuery = $@"
        WITH CTE AS (
            SELECT i.*, ROW_NUMBER() OVER (ORDER BY {orderByClause}) AS RowNum
            FROM api_items i 
            LEFT JOIN api2_units_details ud ON i.unit_id = ud.unit_id
            LEFT JOIN api_groups g ON i.group_id = g.group_id
            LEFT JOIN api2_groups_details gd ON g.group_id = gd.group_id
            LEFT JOIN api_kinds k ON i.kind_id = k.kind_id
            LEFT JOIN api2_kinds_details kd ON k.kind_id = kd.kind_id
            {string.Join(" ", joins)}
            {whereClause}
        )
        SELECT * FROM CTE 
        WHERE RowNum BETWEEN {skipNumber + 1} AND {skipNumber + pageSize};";

        // Execute Main Query
        var items = await _context.Items.FromSqlRaw(finalSqlQuery, sqlParameters.ToArray()).AsNoTracking().ToListAsync();

        // Related rows are loaded for the page's ids in a few batched queries rather than one
        // query per item.
        var itemsTypesIds = items.Where(i => i.TypeId.HasValue).Select(i => i.TypeId!.Value).Distinct().ToList();
        var itemsUnitsIds = items.Select(i => i.UnitId).Distinct().ToList();

        // Fetch UnitDetails for these items
        if (itemsUnitsIds.Count != 0)
        {
            string unitDetailsQuery = $"SELECT * FROM api2_units_details WHERE unit_id IN ({string.Join(", ", itemsUnitsIds)})";

            var unitsDetails = await _context.UnitsDetails.FromSqlRaw(unitDetailsQuery).ToListAsync();

            foreach (var item in items)
            {
                // An item without a details row gets null here, which later makes its DiffQty
                // count as 0.
                item.UnitDetails = unitsDetails.FirstOrDefault(q => q.UnitId == item.UnitId);
            }
        }

        if (itemsTypesIds.Count != 0)
        {
            string typesDetailsQuery = $"SELECT * FROM api2_types_details WHERE type_id IN ({string.Join(", ", itemsTypesIds)})";
            string typesQuantitiesQuery = $"SELECT * FROM api_types_qtys WHERE type_id IN ({string.Join(", ", itemsTypesIds)})";

            var typesDetails = await _context.TypesDetails.FromSqlRaw(typesDetailsQuery).ToListAsync();
            var typesQuantities = await _context.TypeQuantities.FromSqlRaw(typesQuantitiesQuery).ToListAsync();

            foreach (var item in items)
            {
                item.TypeDetails = typesDetails.FirstOrDefault(q => q.TypeId == item.TypeId);
                // Starts a fresh list so each item holds only the quantity rows for its own type.
                item.TypeQuantities = [];
                item.TypeQuantities.AddRange(typesQuantities.Where(tq => tq.TypeId == item.TypeId));
            }
        }

        // Repeats the same FROM, joins and WHERE without the row window. It reuses the same
        // parameter array, so the {n} placeholders line up, and CountAsync wraps it as a subquery.
        string countQuery = $@"
            SELECT i.* FROM api_items i
            LEFT JOIN api2_units_details ud ON i.unit_id = ud.unit_id
            LEFT JOIN api_groups g ON i.group_id = g.group_id
            LEFT JOIN api2_groups_details gd ON g.group_id = gd.group_id
            LEFT JOIN api_kinds k ON i.kind_id = k.kind_id
            LEFT JOIN api2_kinds_details kd ON k.kind_id = kd.kind_id
            " + string.Join(" ", joins) + @"
            " + whereClause;

        int totalCount = await _context.Items.FromSqlRaw(countQuery, sqlParameters.ToArray()).CountAsync();

        List<ItemDto> itemsDto = [];
        bool allowSellLessThanZero = false;

        // Power 510 in state "1" sets the flag passed to the mapper for selling below zero. The
        // same check recurs in the other listings and in CheckItemInStock.
        var user = await _userService.GetWebUser();

        if (user != null)
        {
            var userPower = user.UserPowers.Any(up => up.PowerId == 510 && up.PowerState == "1");
            if (userPower)
            {
                allowSellLessThanZero = true;
            }
        }

        foreach (var item in items)
        {
            // Reserved quantity is fetched once per item on the page, one awaited database call
            // each. A null TypeId is sent as 0.
            var reservedApiQty = await _context.GetTotalApiReservedQuantity(item.TypeId ?? 0);

            var availableQty = GetItemAvailableQuantity(item, reservedApiQty);
            var dto = _itemMapper.ToDto(item, availableQty, allowSellLessThanZero);
            itemsDto.Add(dto);
        }

        return new PaginatedList<ItemDto>(
            pageNumber: query.PageNumber,
            pageSize: pageSize,
            count: totalCount,
            itemsDto
        );
    }

    /// <summary>
    /// Sums current quantities, subtracts API reservations, converts to this unit and subtracts
    /// DiffQty. Example: rows 100 and 20 give 120, minus 30 reserved is 90, divided by unit_convert
    /// 12 is 7.5, minus DiffQty 2 is 5.5. A null reservation makes the whole result null through
    /// lifted arithmetic.
    /// </summary>
    private static decimal? GetItemAvailableQuantity(Item item, decimal? reservedApiQty)
    {
        var typeCurrentQty = item.TypeQuantities.Sum(tq => tq.CurrentQuantity);
        var itemQty = typeCurrentQty - reservedApiQty;
        var convertItemQty = itemQty / item.UnitConvert;
        var diffQty = item.UnitDetails?.DiffQty ?? 0;
        var availableQty = convertItemQty - diffQty;

        return availableQty;
    }

    /// <summary>
    /// Sold quantity sums FatQty over FatDets with the item's UnitId. Items with a null or
    /// non-positive total are dropped, and the top count by sales are returned.
    /// </summary>
    public async Task<List<ItemDto>> GetBestSellersItemsAsync(int count = 10)
    {
        var query = await ApplyItemFiltersAsync(_context.Items
            .Include(i => i.UnitDetails)
            .Include(i => i.Group).ThenInclude(g => g!.GroupDetails)
            .Include(i => i.Kind).ThenInclude(k => k!.KindDetails)
            .Include(i => i.TypeQuantities)
            .AsQueryable());

        var itemsRaw = await query
            .Select(i => new
            {
                Item = i,
                Quantity = i.TypeQuantities.Sum(tq => tq.CurrentQuantity),
                ReservedApiQuantity = _context.GetTotalApiReservedQtyByTypeId(i.TypeId ?? 0)
            })
            .Select(x => new
            {
                x.Item,
                x.Quantity,
                x.ReservedApiQuantity,
                SoldQuantity = _context.FatDets
                    .Where(fd => fd.UnitId == x.Item.UnitId)
                    .Sum(fd => fd.FatQty)
            })
            .Where(i => i.SoldQuantity != null && i.SoldQuantity > 0)
            .OrderByDescending(i => i.SoldQuantity)
            .Take(count)
            .ToListAsync();

        var result = new List<ItemDto>();
        bool allowSellLessThanZero = false;

        var user = await _userService.GetWebUser();

        if (user != null)
        {
            var userPower = user.UserPowers.Any(up => up.PowerId == 510 && up.PowerState == "1");
            if (userPower)
            {
                allowSellLessThanZero = true;
            }
        }

        foreach (var i in itemsRaw)
        {
            // Unlike GetItemsAsync, this available quantity does not subtract the unit's DiffQty.
            var availableQty = (i.Quantity - i.ReservedApiQuantity) / i.Item.UnitConvert;
            var dto = _itemMapper.ToDto(i.Item, availableQty, allowSellLessThanZero);
            result.Add(dto);
        }

        return result;
    }

    public async Task<List<ItemNameDto>> GetItemsNamesAsync(string searchQuery)
    {
        var query = await ApplyItemFiltersAsync(_context.Items
            .Include(i => i.UnitDetails)
            .Include(i => i.Group).ThenInclude(g => g!.GroupDetails)
            .Include(i => i.Kind).ThenInclude(k => k!.KindDetails)
            .AsQueryable());

        if (!string.IsNullOrWhiteSpace(searchQuery))
        {
            var searchTerms = searchQuery.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            foreach (var term in searchTerms)
            {
                // Each term adds another Where, so every term must occur in the name.
                query = query.Where(i => EF.Functions.Like(i.ItemName, $"%{term}%"));
            }
        }

        query = query.OrderBy(i => i.ItemId).ThenBy(i => i.TypeId).ThenBy(i => i.UnitId);


        return new List<ItemNameDto>();
    }

    public async Task<List<ItemDto>> GetSalesItems(int? count)
    {
        // Today's UTC date as a yyyyMMdd integer, so integer comparison follows date order against
        // the offer's start and end values.
        var now = int.Parse(DateTime.UtcNow.ToString("yyyyMMdd"));
        // Keeps items whose offer is flagged active with 1 and whose window contains today. A null
        // start or end leaves that side open.
        var query = await ApplyItemFiltersAsync(_context.Items
            .Include(i => i.UnitDetails)
            .Include(i => i.Group).ThenInclude(g => g!.GroupDetails)
            .Include(i => i.Kind).ThenInclude(k => k!.KindDetails)
            .Include(i => i.TypeQuantities)
            .Include(i => i.OfferDet!).ThenInclude(od => od.Offer)
            .Where(i =>
                i.OfferDet != null &&
                i.OfferDet.Offer.IsActiveOver == 1 &&
                (i.OfferDet.Offer.IntOverStartDate == null || i.OfferDet.Offer.IntOverStartDate <= now) &&
                (i.OfferDet.Offer.IntOverEndDate == null || i.OfferDet.Offer.IntOverEndDate >= now)));



        var itemsRaw = query
            .Select(i => new
            {
                Item = i,
                Quantity = i.TypeQuantities.Sum(tq => tq.CurrentQuantity),
                ReservedApiQuantity = _context.GetTotalApiReservedQtyByTypeId(i.TypeId ?? 0)
            });

        // A null or non-positive count returns all matches. There is no OrderBy, so which rows
        // Take keeps is left to the database.
        if (count != null && count > 0)
        {
            itemsRaw = itemsRaw.Take(count!.Value);
        }

        var itemsList = await itemsRaw.ToListAsync();
        var result = new List<ItemDto>();

        bool allowSellLessThanZero = false;

        var user = await _userService.GetWebUser();

        if (user != null)
        {
            var userPower = user.UserPowers.Any(up => up.PowerId == 510 && up.PowerState == "1");
            if (userPower)
            {
                allowSellLessThanZero = true;
            }
        }

        foreach (var i in itemsList)
        {

            var availableQty = (i.Quantity - i.ReservedApiQuantity) / i.Item.UnitConvert;
            var dto = _itemMapper.ToDto(i.Item, availableQty, allowSellLessThanZero);
            result.Add(dto);
        }

        return result;
    }

    /// <summary>
    /// The parameter is a unit id. Because the shared filters are applied, a stopped or hidden unit
    /// returns null just like a missing one.
    /// </summary>
    public async Task<Item?> GetItemByIdAsync(int unitId)
    {
        var query = _context.Items
            .Include(i => i.UnitDetails)
            .Include(i => i.Group)
            .ThenInclude(g => g!.GroupDetails)
            .Include(i => i.Kind)
            .ThenInclude(k => k!.KindDetails)
            .Where(i => i.UnitId == unitId);

        query = await ApplyItemFiltersAsync(query);

        return await query.FirstOrDefaultAsync();
    }

    /// <summary>
    /// Returns null when the unit is not found or is filtered out, and true at once for a user with
    /// power 510. Otherwise it checks whether the remaining stock after the request still covers
    /// DiffQty.
    /// </summary>
    public async Task<bool?> CheckItemInStock(int unitId, decimal quantity)
    {
        var item = await GetItemByIdAsync(unitId);
        if (item == null)
            return null;

        var user = await _userService.GetWebUser();

        if (user != null)
        {
            var userPower = user.UserPowers.Any(up => up.PowerId == 510 && up.PowerState == "1");
            if (userPower)
            {
                return true;
            }
        }

        var typeId = item.TypeId ?? 0;
        // These functions count the type in base units; like the listings, the available
        // quantity is converted to this unit before the requested quantity is compared.
        var qtyInStock = await _context.GetTotalQuantityInStock(typeId);

        var reservedApiQty = await _context.GetTotalApiReservedQuantity(typeId);

        decimal reservedQty = 0;

        // Reservations from the outer database are counted only when the setting is true. A false
        // or null setting leaves them at 0.
        if (await _settingService.GetBoolAsync("use_outer_db") == true)
        {
            reservedQty = await _outerContext.GetResideReserveQtyAsync(typeId);
        }

        // Example: stock 120, API reserved 30 and outer reserved 6 give 84, and unit_convert 12
        // gives 7. With DiffQty 2, a request of 5 leaves 2, so the result is true, while a request
        // of 6 leaves 1, so it is false.
        var availableQty = (qtyInStock - reservedApiQty - reservedQty) / item.UnitConvert;

        var diffQty = item.UnitDetails?.DiffQty ?? 0;

        return availableQty - quantity >= diffQty;
    }

    /// <summary>
    /// Update or create UnitDetails by UnitId.
    /// </summary>
    public async Task<UnitDetails?> UpdateUnitDetailsByUnitId(UnitDetails unitDetails)
    {
        // Returns null without writing when no item uses this unit id.
        var item = await _context.Items
            .FirstOrDefaultAsync(i => i.UnitId == unitDetails.UnitId);

        if (item == null)
            return null;


        var existing = await _context.UnitsDetails.FirstOrDefaultAsync(u => u.UnitId == unitDetails.UnitId);

        if (existing != null)
        {
            // Only these settings are copied onto the stored row. Its key and any other columns
            // stay as stored.
            existing.DiffQty = unitDetails.DiffQty;
            existing.MaxQty = unitDetails.MaxQty;
            existing.AlertQty = unitDetails.AlertQty;
            existing.UnitDecimalFormat = unitDetails.UnitDecimalFormat;
            existing.DefaultQty = unitDetails.DefaultQty;
            existing.StepQty = unitDetails.StepQty;
            existing.HasQuantityOptions = unitDetails.HasQuantityOptions;
            existing.IsStopped = unitDetails.IsStopped;
            _context.UnitsDetails.Update(existing);
            await _context.SaveChangesAsync();
            return existing;
        }
        else
        {
            // The caller's object itself is inserted, tracked and returned after the save.
            _context.UnitsDetails.Add(unitDetails);
            await _context.SaveChangesAsync();
            return unitDetails;
        }
    }

    /// <summary>
    /// Update or create TypeDetails by TypeId.
    /// </summary>
    public async Task<TypeDetails?> UpdateTypeDetailsByTypeId(TypeDetails typeDetails)
    {
        // Returns null without writing when no item has this type id.
        var item = await _context.Items
            .FirstOrDefaultAsync(i => i.TypeId == typeDetails.TypeId);

        if (item == null)
            return null;

        var existing = await _context.TypesDetails.FirstOrDefaultAsync(t => t.TypeId == typeDetails.TypeId);


        if (existing != null)
        {
            // Only the URLs and the description are copied onto the stored row.
            existing.InfoUrl = typeDetails.InfoUrl;
            existing.VideoUrl = typeDetails.VideoUrl;
            existing.Description = typeDetails.Description;
            _context.TypesDetails.Update(existing);
            await _context.SaveChangesAsync();
            return existing;
        }
        else
        {
            _context.TypesDetails.Add(typeDetails);
            await _context.SaveChangesAsync();
            return typeDetails;
        }
    }

    /// <summary>
    /// Shared filter for the LINQ listings and GetItemByIdAsync. The != true tests let a null
    /// stopped flag pass, and an item passes through either a present group or a present kind that
    /// is not stopped.
    /// </summary>
    private async Task<IQueryable<Item>> ApplyItemFiltersAsync(IQueryable<Item> query)
    {
        query = query.Where(i => i.UnitDetails.IsStopped != true);

        query = query.Where(i =>
            (i.Group != null && i.Group.GroupDetails.IsStopped != true) ||
            (i.Kind != null && i.Kind.KindDetails.IsStopped != true));

        // Same display_unit_type rule as in GetItemsAsync.
        int? displayUnitType = await _settingService.GetIntAsync("display_unit_type");
        if (displayUnitType == 1)
        {
            query = query.Where(i => i.UnitConvert == 1);
        }
        else if (displayUnitType == 2)
        {
            // Compares against the type's largest conversion through a database function mapped on
            // the context, with a null TypeId sent as 0.
            query = query.Where(i => i.UnitConvert == _context.GetMaxUnitConvertByTypeId(i.TypeId ?? 0));
        }

        return query;
    }
}
