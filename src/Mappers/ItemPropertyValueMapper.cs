/*
 * Maps an item's stored property value to its DTO, adding the property's name and, for
 * option-based values, the option value interpreted by property type.
 */
using api.Dtos.ItemPropertyValue;
using api.Helpers;
using api.Models;

namespace api.Mappers
{
    public static class ItemPropertyValueMapper
    {
        /// <summary>
        /// GroupProperty.Property must be loaded. When Option is set, Option.GroupProperty.Property
        /// must also be loaded so PropertyTypeHelper.GetPropertyValue can read Option.Value by the
        /// property's type. Without an Option, OptionValue is null.
        /// </summary>
        public static ItemPropertyValueDto ToDto(this ItemPropertyValue itemPropertyValue)
        {
            return new ItemPropertyValueDto
            {
                ItemPropertyValueId = itemPropertyValue.ItemPropertyValueId,
                TypeId = itemPropertyValue.TypeId,
                GroupPropertyId = itemPropertyValue.GroupPropertyId,
                PropertyName = itemPropertyValue.GroupProperty.Property.Name,
                Value = itemPropertyValue.Value,
                OptionId = itemPropertyValue.OptionId,
                OptionValue = itemPropertyValue.Option != null ? PropertyTypeHelper.GetPropertyValue(itemPropertyValue.Option.Value, itemPropertyValue.Option.GroupProperty.Property.PropertyType) : itemPropertyValue.Option?.Value
            };
        }
    }
}
