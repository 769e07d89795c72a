/*
 * Declares async item access: paged ItemDto queries with optional filters, lookup and stock check
 * keyed by a unit id, and name search. It also declares best-seller and sales lists and updates of
 * UnitDetails and TypeDetails records.
 */
using api.Dtos;
using api.Dtos.Item;
using api.Models;

namespace api.Repositories
{
    public interface IItemsRepository
    {
        Task<PaginatedList<ItemDto>> GetItemsAsync(ItemsQueryObject query,FiltersQueryObject? filters = null);
        Task<Item?> GetItemByIdAsync(int unitId);
        Task<bool?> CheckItemInStock(int unitId, decimal quantity);
        Task<List<ItemNameDto>> GetItemsNamesAsync(string searchText);
        Task<List<ItemDto>> GetBestSellersItemsAsync(int count = 10);
        Task<List<ItemDto>> GetSalesItems(int? count);
        Task<UnitDetails> UpdateUnitDetailsByUnitId(UnitDetails unitDetails);
        Task<TypeDetails> UpdateTypeDetailsByTypeId(TypeDetails typeDetails);
    }
}
