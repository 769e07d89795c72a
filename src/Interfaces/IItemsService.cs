/*
 * Item catalogue contract: filtered paged listing, details by unit id, name search, and paged
 * best-seller and sale lists taking explicit page number and size.
 */
using api.Dtos;
using api.Dtos.Item;

namespace api.Interfaces;

public interface IItemsService
{
    Task<PaginatedList<NItemDto>> GetAllItems(ItemsQueryObject query, FiltersQueryObject? filters = null);
    Task<ItemDetailsDto?> GetItemByUnitId(int unitId);
    Task<List<ItemNameDto>> GetItemsNames(string searchText);
    Task<PaginatedList<NItemDto>> GetBestSellersItems(int pageNumber, int pageSize);
    Task<PaginatedList<NItemDto>> GetSalesItems(int pageNumber, int pageSize);
}
