/*
 * Contract for property values attached to an item unit: list by unit id, add under a group
 * property, update, and delete. Option ids are nullable throughout.
 */
using api.Models;

namespace api.Interfaces;

public  interface IItemsPropertiesValuesRepository
{
    Task<List<ItemPropertyValue>> GetItemPropertyValuesAsync(int unitId);
    Task<ItemPropertyValue> AddItemPropertyValue(int unitId, int groupPropertyId, string value, int? optionId);
    Task<ItemPropertyValue?> UpdateItemPropertyValue(int itemPropertyValueId, string value, int? optionId);
    Task<ItemPropertyValue?> DeleteItemProperty(int itemPropertyValueId);
}
