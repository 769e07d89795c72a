/*
 * Declares async list, get, add, update and delete of Property records by integer id. Update
 * applies an UpdatePropertyDto to an id, and delete returns the Property.
 */
using api.Dtos.Property;
using api.Models;

namespace api.Interfaces
{
    public interface IPropertiesRepository
    {
        Task<List<Property>> GetAllPropertiesAsync();
        Task<Property> GetPropertyByIdAsync(int propertyId);
        Task<Property> AddPropertyAsync(Property property);
        Task<Property> UpdatePropertyAsync(int propertyId, UpdatePropertyDto updatePropertyDto);
        Task<Property> DeletePropertyAsync(int propertyId);
    }
}
