/*
 * Contract for mapping item entities to DTOs of several shapes. Callers supply already computed
 * parts such as image URLs, prices, available quantity, cart quantity, offer, variants and units,
 * along with the allowSellLessThanZero flag; only ToDto leaves quantity and that flag optional.
 */
using api.Dtos.Item;
using api.Models;

namespace api.Interfaces;
public interface IItemMapper
{
    ItemDto ToDto(Item item, decimal? quantity = null, bool? allowSellLessThanZero = null);
    NItemDto NToDto(Item item, string imageUrl, List<string> imagesUrls, ItemPrices itemPrices, decimal availableQuantity, bool allowSellLessThanZero);
    ItemDetailsDto ToDetailsDto(Item item, string imageUrl, List<string> imagesUrls, ItemPrices itemPrices, Offer offer, decimal? quantityInCart, decimal availableQuantity, bool allowSellLessThanZero, List<ItemVariantDto> variants, List<object> units);
    ItemVariantDto ToVariantDto(Item item, string imageUrl, ItemPrices itemPrices);
    ItemNameDto ToNameDto(int unitId, string itemName, string unitName, string imageUrl);
}
