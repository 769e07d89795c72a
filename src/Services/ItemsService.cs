/*
 * Serves catalog items from the database as paged lists, name search results and a detail view,
 * and inserts or updates the per-unit and per-type detail rows. The paged listings follow the same
 * steps: build a filtered, ordered query, count it, read one page of UnitId values, then reload
 * just those rows with related data and stock quantity through IncludeQuantity. Each row is then
 * priced with CheckItemOffer and CalcItemPrices and mapped by the item mapper. The
 * "display_unit_type" and "hide_unavailable_items" settings and the
 * "allow_sale_with_minus_store_qty" user power feed MarketFilters. When that power is granted, the
 * hide flag is forced to false.
 */
using System;
using System.Linq.Expressions;
using api.Controllers;
using api.Data;
using api.Dtos;
using api.Dtos.Item;
using api.Extensions;
using api.Helpers;
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

namespace api.Services
{

    /// <summary>
    /// The primary constructor parameters are copied into readonly fields. AppDbContext serves
    /// items, carts, offers and detail rows, while OuterDbContext is used here only to read
    /// reserved quantities by type.
    /// </summary>
    public class ItemsService(
      AppDbContext dbContext,
      OuterDbContext outerDbContext,
      IItemMapper itemMapper,
      ISettingService settingService,
      IImagesService imagesService,
      IUserService userService,
      IUserContext userContext) : IItemsService
    {
        private readonly AppDbContext _dbContext = dbContext;
        private readonly OuterDbContext _outerDbContext = outerDbContext;
        private readonly IItemMapper _itemMapper = itemMapper;
        private readonly ISettingService _settingService = settingService;
        private readonly IImagesService _imagesService = imagesService;
        private readonly IUserService _userService = userService;
        private readonly IUserContext _userContext = userContext;

        /// <summary>
        /// Filters combine with AND, except the property filters, which match if any one of them
        /// matches. PageNumber is 1-based: page 3 with PageSize 20 skips 40 rows and takes the next
        /// 20. The total in the result counts every matching row before paging.
        /// </summary>
        public async Task<PaginatedList<NItemDto>> GetAllItems(ItemsQueryObject query, FiltersQueryObject? filters = null)
        {
            // A null answer for the user power counts as not granted.
            var allowSaleWithMinusStoreQty = await _userService.GetUserPower("allow_sale_with_minus_store_qty") ?? false;
            var itemsQuery = _dbContext.Items.AsQueryable();
            
            if (!string.IsNullOrWhiteSpace(query.SearchQuery))
            {
                // Each token adds its own Where, so every token must occur somewhere in ItemName.
                // A search for "red shirt" matches names that contain both substrings in either
                // order. RemoveEmptyEntries keeps repeated spaces from adding empty tokens.
                var searchTokens = query.SearchQuery.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                foreach (var token in searchTokens)
                {
                    itemsQuery = itemsQuery.Where(i => i.ItemName.Contains(token));
                }
            }
            if (query.KindId.HasValue)
                itemsQuery = itemsQuery.Where(i => i.KindId == query.KindId.Value);
            if (query.GroupId.HasValue)
                itemsQuery = itemsQuery.Where(i => i.GroupId == query.GroupId.Value);
            if (query.TypeId.HasValue)
                itemsQuery = itemsQuery.Where(i => i.TypeId == query.TypeId.Value);
            if (query.ItemId.HasValue)
                itemsQuery = itemsQuery.Where(i => i.ItemId == query.ItemId.Value);
            if (query.MinPrice.HasValue)
                itemsQuery = itemsQuery.Where(i => i.OutPrice >= query.MinPrice.Value);
            if (query.MaxPrice.HasValue)
                itemsQuery = itemsQuery.Where(i => i.OutPrice <= query.MaxPrice.Value);
            // When IsAvailable is true, stock summed over TypeQuantities and the reserved quantity
            // for the type are both divided by UnitConvert, and the difference must be above zero.
            // Example: 30 in stock, 6 reserved, UnitConvert 12 gives 2.5 - 0.5 = 2, so the row is
            // kept. A null TypeId looks up reservations for type 0. When IsAvailable is false or
            // null, no filter is added.
            if (query.IsAvailable == true)
                itemsQuery = itemsQuery.Where(i => i.TypeQuantities.Sum(tq => tq.CurrentQuantity) / i.UnitConvert - (AppDbContext.GetTotalApiReservedQtyByTypeId(i.TypeId ?? 0) / i.UnitConvert) > (decimal)0);

            // If filters is null, the comparison is null > 0, which is false, so no filter is
            // added. Items without a ColorId are excluded whenever any colors are given.
            if (filters?.Colors.Count > 0)
                itemsQuery = itemsQuery.Where(i => i.ColorId != null && filters.Colors.Contains(i.ColorId ?? 0));

            if (filters?.Sizes.Count > 0)
                itemsQuery = itemsQuery.Where(i => i.SizeId != null && filters.Sizes.Contains(i.SizeId ?? 0));

            // The expression starts as a constant false so that chaining with Or leaves only the
            // real conditions deciding the match.
            if (filters?.Properties?.Count > 0)
            {
                // Build OR expression for all property filters
                Expression<Func<Item, bool>> propertyFilter = item => false;

                foreach (var property in filters.Properties)
                {
                    // Each built condition captures its own filter entry, so the combined
                    // expression tests every property and not only the last one.
                    var localProperty = property;
                    Expression<Func<Item, bool>> propertyCondition = item =>
                        item.PropertiesValues.Any(pv =>
                            pv.GroupPropertyId == localProperty.GroupPropertyId &&
                            (
                                // Check option ID (for select/multiselect/radio/checkbox)
                                (localProperty.OptionId != null && pv.OptionId == localProperty.OptionId.Value) ||
                                // Check value (for text/number/date/color)
                                (!string.IsNullOrEmpty(localProperty.Value) && pv.Value == localProperty.Value)
                            )
                        );

                    // A property entry matches on its OptionId when one is set, or on an exact
                    // Value when one is given. An entry with neither set never matches.
                    propertyFilter = propertyFilter.Or(propertyCondition);
                }

                itemsQuery = itemsQuery.Where(propertyFilter);
            }

            // True keeps only units whose details mark them stopped. False keeps the rest,
            // including units with no UnitDetails row. Null adds no filter.
            if (query.IsStopped != null)
            {
                itemsQuery = itemsQuery.Where(i => query.IsStopped.Value
                    ? i.UnitDetails != null && i.UnitDetails.IsStopped == true
                    : i.UnitDetails == null || i.UnitDetails.IsStopped != true
                );
            }

            // Market filtering is skipped only when the caller asks to include stopped items. It
            // is applied here with a reserved quantity of 0.
            if (!query.IncludeStoppedItems)
            {
                var displayUnitType = await _settingService.GetIntAsync("display_unit_type") ?? 0;
                var hideUnAvailableItems = allowSaleWithMinusStoreQty
                    ? false
                    : await _settingService.GetBoolAsync("hide_unavailable_items") ?? false;
                itemsQuery = itemsQuery.MarketFilters(displayUnitType, hideUnAvailableItems, 0);
            }

            // Only these keys are accepted as sort fields, compared ignoring case. Any other
            // SortBy value falls back to sorting by ItemId.
            var itemSelectExpressions = new Dictionary<string, Expression<Func<Item, object>>>(StringComparer.OrdinalIgnoreCase)
            {
                ["unit_id"] = i => i.UnitId,
                ["type_id"] = i => i.TypeId ?? 0,
                ["item_id"] = i => i.ItemId ?? 0,
                ["item_name"] = i => i.ItemName ?? string.Empty,
                ["out_price"] = i => i.OutPrice,
            };

            if (!itemSelectExpressions.TryGetValue(query.SortBy, out var sortExpression))
                sortExpression = i => i.ItemId ?? 0;

            // The ThenBy chain fixes the order among rows with equal sort values, so Skip and Take
            // cut consistent pages.
            itemsQuery = (query.IsDescending
                ? itemsQuery.OrderByDescending(sortExpression)
                : itemsQuery.OrderBy(sortExpression)
            ).ThenBy(i => i.ItemId ?? 0)
                .ThenBy(i => i.TypeId ?? 0)
                .ThenBy(i => i.UnitId);

            // The count runs on the filtered query before paging, so it reflects every matching
            // row.
            var totalItems = await itemsQuery.CountAsync();

            // Only the UnitId column of the page is read here. The full rows and their includes
            // are loaded in a second query.
            var pagedIds = await itemsQuery
                .Select(i => i.UnitId)
                .Skip((query.PageNumber - 1) * query.PageSize)
                .Take(query.PageSize)
                .ToListAsync();

            // The id list does not carry order into the reload query, so the same ordering is
            // applied again to return rows in page order.
            var queryWithInclude = _dbContext.Items.AsQueryable();
            queryWithInclude = (query.IsDescending
                ? queryWithInclude.OrderByDescending(sortExpression)
                : queryWithInclude.OrderBy(sortExpression)
            ).ThenBy(i => i.ItemId ?? 0)
                .ThenBy(i => i.TypeId ?? 0)
                .ThenBy(i => i.UnitId);

            // IncludeQuantity yields pairs of Item and Quantity, which the loop below unpacks.
            var items = await queryWithInclude
                .Where(i => pagedIds.Contains(i.UnitId))
                .Include(i => i.UnitDetails)
                .Include(i => i.TypeDetails)
                .Include(i => i.OfferDet)
                .AsNoTracking()
                .IncludeQuantity()
                .ToListAsync();

            // ---- Compute price ---- //
            var defaultPriceId = await _settingService.GetIntAsync("default_price_class");
            // Only the first Offer row is read. Its date window is checked once and applies to
            // pricing for all items on the page.
            var offer = await _dbContext.Offers.FirstOrDefaultAsync();
            var checkOffer = CheckItemOffer(offer);

            var itemsDto = new List<NItemDto>();
            foreach (var iq in items)
            {
                var item = iq.Item;
                var qty = iq.Quantity;
                // The "1.*" pattern selects the main image in the unit's folder; the next line
                // collects every file in that folder.
                var fileUrl = _imagesService.GetFileUrl(Path.Combine("items", item.UnitId.ToString(), "1.*"));
                var allSubImageUrl = _imagesService.GetFilesUrls(Path.Combine("items", item.UnitId.ToString()));

                // The row is priced and then mapped together with its image URLs, stock quantity
                // and the sale-with-minus-stock power.
                var itemPrices = CalcItemPrices(item, checkOffer, defaultPriceId);
                var itemDto = _itemMapper.NToDto(item, fileUrl, allSubImageUrl, itemPrices, qty, allowSaleWithMinusStoreQty);

                itemsDto.Add(itemDto);
            }

            return new PaginatedList<NItemDto>(query.PageNumber, query.PageSize, totalItems, itemsDto);
        }

        // item-details.service
        public async Task<ItemDetailsDto> GetItemByUnitId(int unitId)
        {
            // Returns null when no row with this UnitId passes MarketFilters, even if the unit
            // exists. Otherwise it builds a detail DTO with images, stock net of reservations,
            // prices, the caller's cart quantity, sibling variants and the list of units for the
            // same type.
            var displayUnitType = await _settingService.GetIntAsync("display_unit_type") ?? 0;
            var allowSaleWithMinusStoreQty = await _userService.GetUserPower("allow_sale_with_minus_store_qty") ?? false;
            var hideUnAvailableItems = allowSaleWithMinusStoreQty
                ? false
                : await _settingService.GetBoolAsync("hide_unavailable_items") ?? false;
            int? typeId = null;
            decimal reservedQty = 0;
            // Reservations are only read when the user may not sell below stock. With the power
            // granted, reservedQty stays 0 for the filter.
            if (!allowSaleWithMinusStoreQty)
            {
                typeId = await _dbContext.Items.Where(i => i.UnitId == unitId).Select(i => i.TypeId).FirstOrDefaultAsync();
                reservedQty = await _outerDbContext.GetResideReserveQtyAsync(typeId ?? 0);
            }
            // PropertiesValues is included twice so that both branches load: the group property
            // with its Property, and the Option.
            var sameUnIdItems = _dbContext.Items
                .Include(i => i.Color)
                .Include(i => i.Size)
                .Include(i => i.Group)
                    .ThenInclude(g => g.GroupDetails)
                .Include(i => i.Kind)
                    .ThenInclude(g => g.KindDetails)
                .Include(i => i.UnitDetails)
                .Include(i => i.TypeDetails)
                .Include(i => i.PropertiesValues) //  Load all property values for this item
                    .ThenInclude(p => p.GroupProperty) // Load the property definition
                        .ThenInclude(gp => gp.Property) // Load specific property type name
                .Include(i => i.PropertiesValues) //  Load all property values for this item
                    .ThenInclude(p => p.Option) // Option for select and multiSelect types
                .Include(i => i.OfferDet)
                .Where(i => i.UnitId == unitId)
                .MarketFilters(displayUnitType, hideUnAvailableItems, reservedQty);

            var item = await sameUnIdItems
                .IncludeQuantity()
                .FirstOrDefaultAsync();

            // A null return lets the caller tell a missing or filtered-out unit apart from a found
            // one.
            if (item == null)
                return null;
            // ---- Compute item mainUrl and SubUrls---- //
            var _item = item.Item;

            // Image URLs come from the unit's own folder, the same as in the list views.
            var mainImageUrl = _imagesService.GetFileUrl(Path.Combine("items", _item.UnitId.ToString(), "1.*"));
            var allImagesUrl = _imagesService.GetFilesUrls(Path.Combine("items", _item.UnitId.ToString()));

            // ---- Compute item Quantity ---- //
            var availableQuantity = item.Quantity;
            // The quantity shown is the stock minus the reserved quantity for the item's type,
            // converted from base units to this unit. It can be negative.
            availableQuantity -= await _outerDbContext.GetResideReserveQtyAsync(_item.TypeId ?? 0) / _item.UnitConvert ?? 0;

            // ---- Compute price ---- //
            var defaultPriceId = await _settingService.GetIntAsync("default_price_class");
            // The offer and its date check are evaluated the same way as in the list methods, so
            // the detail view shows the same price as the listings.
            var offer = await _dbContext.Offers.FirstOrDefaultAsync();
            var checkOffer = CheckItemOffer(offer);
            var itemPrices = CalcItemPrices(_item, checkOffer, defaultPriceId);

            // ---- Compute CustomerQty in cart ---- //
            decimal? customerQty = null;
            // Customers are matched by ClientId and guests by SessionId. If the user is neither,
            // customerQty stays null. The sum covers the owner's cart rows of this unit.
            if (_userContext.Current.IsCustomer == true)
            {
                customerQty = await _dbContext.Carts
                    .Where(cart => cart.ClientId == _userContext.Current.ClientId && cart.UnitId == unitId)
                    .SumAsync(c => c.Quantity);
            }
            else if (_userContext.Current.IsGuest == true)
            {
                customerQty = await _dbContext.Carts
                    .Where(cart => cart.SessionId == _userContext.Current.SessionId && cart.UnitId == unitId)
                    .SumAsync(c => c.Quantity);
            }

            // Variants are other types of the same ItemId that share this unit's UnitConvert,
            // filtered the same way and loaded with their Color and Size.
            var sameItemBrands = await _dbContext.Items
                .Include(i => i.Color)
                .Include(i => i.Size)
                .MarketFilters(displayUnitType, hideUnAvailableItems, 0)
                .Where(i => i.ItemId == _item.ItemId && i.TypeId != _item.TypeId && i.UnitConvert == _item.UnitConvert)
                .ToListAsync();

            // This list holds every unit of the same type that passes the filters, including the
            // current unit.
            var sameTypesUnits = await _dbContext.Items
                .Include(i => i.Color)
                .Include(i => i.Size)
                .MarketFilters(displayUnitType, hideUnAvailableItems, 0)
                .Where(i => i.TypeId == _item.TypeId)
                .ToListAsync();

            // Each variant is priced with the same offer check and default price class as the main
            // item. Only its main image URL is passed to the mapper.
            var sameItemBrandsVariants = sameItemBrands
                .Select(i =>
                {
                    var itemPrices = CalcItemPrices(i, checkOffer, defaultPriceId);
                    var unitFileUrl = _imagesService.GetFileUrl(Path.Combine("items", i.UnitId.ToString(), "1.*"));

                    return _itemMapper.ToVariantDto(i, unitFileUrl, itemPrices);
                })
                .ToList();

            // Only UnitId, UnitConvert and UnitName are passed on for each unit, as anonymous
            // objects.
            var sameTypesUnitsNames = new List<object>();
            foreach (var sub in sameTypesUnits.Select(i => new { i.UnitId, i.UnitConvert, i.UnitName }))
            {
                sameTypesUnitsNames.Add(sub);
            }

            var itemDto = _itemMapper.ToDetailsDto(
                _item, mainImageUrl, allImagesUrl,
                itemPrices, offer, customerQty, availableQuantity,
                allowSaleWithMinusStoreQty, sameItemBrandsVariants,
                units: sameTypesUnitsNames
            );

            return itemDto;
        }

        // item-details.service
        public async Task<UnitDetails> UpdateUnitDetailsByUnitId(UnitDetails unitDetails)
        {
            // Returns null when no item has this UnitId, so a details row is never created for an
            // unknown unit.
            var existingItem = await _dbContext.Items.FirstOrDefaultAsync(i => i.UnitId == unitDetails.UnitId);

            if (existingItem == null)
            {
                return null;
            }

            // If a row exists, only the listed quantity and stop fields are copied onto it and the
            // tracked entity is returned. Otherwise the incoming object itself is inserted and
            // returned.
            UnitDetails? existing = await _dbContext.UnitsDetails.FirstOrDefaultAsync(u => u.UnitId == unitDetails.UnitId);
            if (existing != null)
            {
                existing.DiffQty = unitDetails.DiffQty;
                existing.MaxQty = unitDetails.MaxQty;
                existing.AlertQty = unitDetails.AlertQty;
                existing.UnitDecimalFormat = unitDetails.UnitDecimalFormat;
                existing.DefaultQty = unitDetails.DefaultQty;
                existing.StepQty = unitDetails.StepQty;
                existing.HasQuantityOptions = unitDetails.HasQuantityOptions;
                existing.IsStopped = unitDetails.IsStopped;
                _dbContext.UnitsDetails.Update(existing);
                await _dbContext.SaveChangesAsync();
                return existing;
            }
            else
            {
                _dbContext.UnitsDetails.Add(unitDetails);
                await _dbContext.SaveChangesAsync();
                return unitDetails;
            }
        }

        // item-details.service
        public async Task<TypeDetails> UpdateTypeDetailsByTypeId(TypeDetails typeDetails)
        {
            // Returns null unless at least one item uses this TypeId.
            var existingItem = await _dbContext.Items.FirstOrDefaultAsync(i => i.TypeId == typeDetails.TypeId);

            if (existingItem == null)
            {
                return null;
            }

            // An existing row gets only InfoUrl, VideoUrl and Description from the input. A
            // missing row is created from the input object as given.
            TypeDetails? existing = await _dbContext.TypesDetails.FirstOrDefaultAsync(t => t.TypeId == typeDetails.TypeId);
            if (existing != null)
            {
                existing.InfoUrl = typeDetails.InfoUrl;
                existing.VideoUrl = typeDetails.VideoUrl;
                existing.Description = typeDetails.Description;
                _dbContext.TypesDetails.Update(existing);
                await _dbContext.SaveChangesAsync();
                return existing;
            }
            else
            {
                _dbContext.TypesDetails.Add(typeDetails);
                await _dbContext.SaveChangesAsync();
                return typeDetails;
            }
        }


        /// <summary>
        /// Unlike GetAllItems, this method does no paging and returns every matching unit. Name
        /// tokens must all occur in ItemName, and results are ordered by ItemId, TypeId and UnitId.
        /// </summary>
        public async Task<List<ItemNameDto>> GetItemsNames(string searchQuery)
        {
            var displayUnitType = await _settingService.GetIntAsync("display_unit_type");
            var allowSaleWithMinusStoreQty = await _userService.GetUserPower("allow_sale_with_minus_store_qty") ?? false;
            var hideUnAvailableItems = allowSaleWithMinusStoreQty
                ? false
                : await _settingService.GetBoolAsync("hide_unavailable_items") ?? false;

            var query = _dbContext.Items.AsQueryable()
                .MarketFilters(displayUnitType ?? 0, hideUnAvailableItems, 0);
            if (!string.IsNullOrWhiteSpace(searchQuery))
            {
                var searchTokens = searchQuery.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                foreach (var token in searchTokens)
                {
                    query = query.Where(i => i.ItemName.Contains(token));
                }
            }
            query = query
            .OrderBy(i => i.ItemId)
            .ThenBy(i => i.TypeId)
            .ThenBy(i => i.UnitId);
            // The mapper and image service calls sit in the final projection, so EF Core runs them
            // on the client for each row after reading the selected columns.
            return await query.Select(i => _itemMapper.ToNameDto(
                i.UnitId,
                i.ItemName,
                i.UnitName,
                _imagesService.GetFileUrl(Path.Combine("items", i.UnitId.ToString(), "1.*"))
            )).ToListAsync();
        }

        /// <summary>
        /// Ranks units that appear in at least one FatDets row by their summed FatQty and returns
        /// one page of them, priced and mapped like GetAllItems.
        /// </summary>
        public async Task<PaginatedList<NItemDto>> GetBestSellersItems(int pageNumber, int pageSize)
        {
            var displayUnitType = await _settingService.GetIntAsync("display_unit_type") ?? 0;
            var allowSaleWithMinusStoreQty = await _userService.GetUserPower("allow_sale_with_minus_store_qty") ?? false;
            var hideUnAvailableItems = allowSaleWithMinusStoreQty
                ? false
                : await _settingService.GetBoolAsync("hide_unavailable_items") ?? false;
            // Items without FatDets are left out, so the count covers only the items that sold.
            var itemsQueryFilter = _dbContext.Items
                .MarketFilters(displayUnitType, hideUnAvailableItems, 0)
                .Where(i => i.FatDets.Count != 0);
            // The total counts only sold items that pass the market filters.
            var totalItems = await itemsQueryFilter.CountAsync();

            // The items are ranked by total FatQty sold, highest first.
            var pagedIds = await itemsQueryFilter
                .OrderByDescending(i => i.FatDets.Sum(fd => fd.FatQty) ?? 0)
                .ThenBy(i => i.ItemId ?? 0)
                .ThenBy(i => i.TypeId ?? 0)
                .ThenBy(i => i.UnitId)
                .Select(i => i.UnitId)
                .Skip((pageNumber - 1) * pageSize)
                .Take(pageSize)
                .ToListAsync();

            // The id list does not order the reload query, so the sales ranking and tie-breakers
            // are applied again to return rows in page order.
            var items = await _dbContext.Items
                .Where(i => pagedIds.Contains(i.UnitId))
                .Include(i => i.UnitDetails)
                .Include(i => i.TypeDetails)
                .Include(i => i.OfferDet)
                .OrderByDescending(i => i.FatDets.Sum(fd => fd.FatQty))
                .ThenBy(i => i.ItemId ?? 0)
                .ThenBy(i => i.TypeId ?? 0)
                .ThenBy(i => i.UnitId)
                .IncludeQuantity()
                .AsNoTracking()
                .ToListAsync();

            // Compute price service
            var defaultPriceId = await _settingService.GetIntAsync("default_price_class");
            // Prices follow the same offer check and price class rules as the other listings.
            var offer = await _dbContext.Offers.FirstOrDefaultAsync();
            var checkOffer = CheckItemOffer(offer);

            var itemsDto = new List<NItemDto>();
            // Each row is mapped with its stock quantity from IncludeQuantity.
            foreach (var itemQuantity in items)
            {
                var item = itemQuantity.Item;
                var qty = itemQuantity.Quantity;
                var fileUrl = _imagesService.GetFileUrl(Path.Combine("items", item.UnitId.ToString(), "1.*"));
                var allSubImageUrl = _imagesService.GetFilesUrls(Path.Combine("items", item.UnitId.ToString()));

                var itemPrices = CalcItemPrices(item, checkOffer, defaultPriceId);
                var itemDto = _itemMapper.NToDto(item, fileUrl, allSubImageUrl, itemPrices, qty, allowSaleWithMinusStoreQty);
                itemsDto.Add(itemDto);
            }

            return new PaginatedList<NItemDto>(pageNumber, pageSize, totalItems, itemsDto);
        }



        /// <summary>
        /// Lists units with a positive offer percentage, but only while the current offer is inside
        /// its date window.
        /// </summary>
        public async Task<PaginatedList<NItemDto>> GetSalesItems(int pageNumber, int pageSize)
        {
            var displayUnitType = await _settingService.GetIntAsync("display_unit_type") ?? 0;
            var allowSaleWithMinusStoreQty = await _userService.GetUserPower("allow_sale_with_minus_store_qty") ?? false;
            var hideUnAvailableItems = allowSaleWithMinusStoreQty
                ? false
                : await _settingService.GetBoolAsync("hide_unavailable_items") ?? false;

            // Only the first Offer row is considered. CheckItemOffer decides whether the sale list
            // is shown at all.
            var offer = await _dbContext.Offers.FirstOrDefaultAsync();

            var checkOffer = CheckItemOffer(offer);
            // An inactive or missing offer returns an empty page with a total of 0, without
            // querying items.
            if (!checkOffer)
            {
                return new PaginatedList<NItemDto>(pageNumber, pageSize, 0, new List<NItemDto>());
            }

            // Units without an OfferDet or with a null or zero OverPer are left out, since they
            // have no discount to show.
            var itemsQuery = _dbContext.Items.AsQueryable()
                .Where(i =>
                    i.OfferDet != null &&
                    i.OfferDet.OverPer != null &&
                    i.OfferDet.OverPer > 0
                )
                .MarketFilters(displayUnitType, hideUnAvailableItems, 0);

            var totalItems = await itemsQuery.CountAsync();

            // The order is ItemId, TypeId, then UnitId, and is repeated on the reload below to
            // keep rows in page order.
            var pagedIds = await itemsQuery
                .OrderBy(i => i.ItemId ?? 0)
                .ThenBy(i => i.TypeId ?? 0)
                .ThenBy(i => i.UnitId)
                .Select(i => i.UnitId)
                .Skip((pageNumber - 1) * pageSize)
                .Take(pageSize)
                .ToListAsync();

            // The reload applies no filters of its own. It fetches exactly the page's ids with
            // their details and offer row.
            var items = await _dbContext.Items
                .AsNoTracking()
                .Where(i => pagedIds.Contains(i.UnitId))
                .Include(i => i.UnitDetails)
                .Include(i => i.TypeDetails)
                .Include(i => i.OfferDet)
                .OrderBy(i => i.ItemId ?? 0)
                .ThenBy(i => i.TypeId ?? 0)
                .ThenBy(i => i.UnitId)
                .IncludeQuantity()
                .ToListAsync();

            // Compute price service
            var defaultPriceId = await _settingService.GetIntAsync("default_price_class");

            // checkOffer is true here, so every row gets its OfferDet discount and offer price
            // class.
            var itemsDto = new List<NItemDto>();
            foreach (var itemQuantity in items)
            {
                var item = itemQuantity.Item;
                var qty = itemQuantity.Quantity;
                var fileUrl = _imagesService.GetFileUrl(Path.Combine("items", item.UnitId.ToString(), "1.*"));
                var allSubImageUrl = _imagesService.GetFilesUrls(Path.Combine("items", item.UnitId.ToString()));

                var itemPrices = CalcItemPrices(item, checkOffer, defaultPriceId);
                var itemDto = _itemMapper.NToDto(item, fileUrl, allSubImageUrl, itemPrices, qty, allowSaleWithMinusStoreQty);
                itemsDto.Add(itemDto);
            }

            return new PaginatedList<NItemDto>(pageNumber, pageSize, totalItems, itemsDto);
        }

        // helper function for:
        // GetAllItems
        // GetItemByUnitId
        // GetBestSellersItems
        // GetSalesItems
        private static bool CheckItemOffer(Offer offer)
        {
            // A null offer is inactive. A missing start or end date leaves that side open, and
            // both bounds are inclusive against today's UTC date converted to the same integer
            // form as the stored dates.
            var todayDateInt = DateTimeHelper.ToIntFromDate(DateTime.UtcNow);
            return offer != null &&
                (!offer.IntOverStartDate.HasValue || offer.IntOverStartDate.Value <= todayDateInt) &&
                (!offer.IntOverEndDate.HasValue || offer.IntOverEndDate.Value >= todayDateInt);
        }

        // helper function for:
        // GetAllItems
        // GetItemByUnitId
        // GetBestSellersItems
        // GetSalesItems
        private decimal GetItemPrice(Item item, int? defaultPriceId, byte? priceId = null)
        {
            // The price class comes from priceId if given, else the current user's PriceId, else
            // the default setting. Classes 2 to 8 use the matching OutPrice field when it has a
            // value. Class 1, null, any other number, or an empty field falls back to OutPrice.
            // Example: class 5 with OutPrice5 null yields OutPrice.
            decimal price = item.OutPrice;
            var priceClass = priceId ?? _userContext.Current.PriceId ?? defaultPriceId;
            switch (priceClass)
            {
                case 2 when item.OutPrice2.HasValue: price = item.OutPrice2.Value; break;
                case 3 when item.OutPrice3.HasValue: price = item.OutPrice3.Value; break;
                case 4 when item.OutPrice4.HasValue: price = item.OutPrice4.Value; break;
                case 5 when item.OutPrice5.HasValue: price = item.OutPrice5.Value; break;
                case 6 when item.OutPrice6.HasValue: price = item.OutPrice6.Value; break;
                case 7 when item.OutPrice7.HasValue: price = item.OutPrice7.Value; break;
                case 8 when item.OutPrice8.HasValue: price = item.OutPrice8.Value; break;
                default: break;
            }
            return price;
        }

        // helpers function uned in :
        // GetAllItems
        // GetItemByUnitId
        // GetBestSellersItems
        // GetSalesItems
        private ItemPrices CalcItemPrices(Item item,
            bool checkOffer,
            int? defaultPriceId)
        {
            // Offer data is used only when the offer is active. An OverPriceId of -30 is treated
            // as no override, so the user's or default price class applies. A missing OfferDet
            // leaves both the discount and the override null.
            decimal? discountPer = null;
            byte? offerPriceId = null;
            if (checkOffer)
            {
                discountPer = item.OfferDet?.OverPer;
                offerPriceId = item.OfferDet?.OverPriceId != -30 ? (byte?)item.OfferDet?.OverPriceId : null;
            }

            decimal price = GetItemPrice(item, defaultPriceId, offerPriceId);
            // TaxPer is a percentage. The discount is applied after tax: price 100 with TaxPer 15
            // gives 115, and a 10 percent discount then gives a NetPrice of 103.5.
            decimal priceWithTax = price * (1 + item.TaxPer / 100);
            decimal netPrice = priceWithTax * (1 - (discountPer ?? 0) / 100);
            return new ItemPrices()
            {
                Price = price,
                PriceWithTax = priceWithTax,
                NetPrice = netPrice,
                DiscountPer = discountPer,
                OfferPriceId = offerPriceId
            };
        }

    }
}
