/*
 * Contract with three PutItemDiscount overloads, one per item DTO shape, plus a nullable discount
 * lookup for an item entity.
 */
using api.Dtos.Item;
using api.Models;

namespace api.Interfaces;

public interface IItemDiscountService
{
    Task<ItemDto> PutItemDiscount(ItemDto item);
    Task<ItemDetailsDto> PutItemDiscount(ItemDetailsDto item);
    Task<ItemVariantDto> PutItemDiscount(ItemVariantDto item);
    Task<decimal?> GetItemDiscount(Item item);
}
