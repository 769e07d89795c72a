/*
 * Maps Property entities to and from transfer objects. Outgoing DTOs carry the property type as
 * the name returned by ToName, while incoming create DTOs keep the raw type value.
 */
using api.Dtos.Property;
using api.Helpers;
using api.Models;

namespace api.Mappers
{
    public static class PropertyMappers
    {
        public static PropertyDto ToDto(this Property property)
        {
            {
                return new PropertyDto
                {
                    PropertyId = property.PropertyId,
                    Name = property.Name,
                    PropertyType = property.PropertyType.ToName()
                };
            }
        }
        /// <summary>
        /// PropertyId is not set here, so it keeps its default until the store assigns one.
        /// </summary>
        public static Property ToProperty(this CreatePropertyDto propertyDto)
        {
            return new Property
            {
                Name = propertyDto.Name,
                PropertyType = propertyDto.PropertyType
            };
        }
    }
}
