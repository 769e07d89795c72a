/*
 * Maps property options to and from transfer objects. The stored value is text, and on the way out
 * it is converted to a typed value according to the owning property's type.
 */
using System.Text.Json;
using api.Dtos.PropertyOption;
using api.Helpers;
using api.Models;

namespace api.Mappers
{
    public static class PropertyOptionMappers
    {
        public static PropertyOptionDto ToDto(this PropertyOption propertyOption)
        {
            {
                // When GroupProperty is loaded, Value goes through PropertyTypeHelper using
                // GroupProperty.Property's type, and GroupProperty.Property must then be loaded
                // too. When GroupProperty is null, the raw stored string passes through unchanged.
                return new PropertyOptionDto
                {
                    OptionId = propertyOption.OptionId,
                    GroupPropertyId = propertyOption.GroupPropertyId,
                    Value = propertyOption.GroupProperty != null 
                    ? PropertyTypeHelper.GetPropertyValue(propertyOption.Value, propertyOption.GroupProperty.Property.PropertyType) 
                    : propertyOption.Value,
                };
            }
        } 


        /// <summary>
        /// Value is stored as the result of its ToString, which is the text form that ToDto later
        /// converts back by type.
        /// </summary>
        public static PropertyOption ToPropertyOption(this CreatePropertyOptionDto propertyOptionDto)
        {
            {
                return new PropertyOption
                {
                    GroupPropertyId = propertyOptionDto.GroupPropertyId,
                    Value = propertyOptionDto.Value.ToString()
                };
            }
        }

    }
}
