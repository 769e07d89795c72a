/*
 * Declares async list, get, add, update and delete of PropertyOption records, returning
 * PropertyOption from each single-record call. Listing takes an optional groupPropertyId, and
 * update takes an id plus an UpdatePropertyOptionDto rather than a whole entity.
 */
using api.Dtos.Property;
using api.Dtos.PropertyOption;
using api.Models;

namespace api.Interfaces
{
    public interface IPropertiesOptionsRepository
    {
        Task<List<PropertyOption>> GetAllPropertiesOptionsAsync(int? groupPropertyId = null);
        Task<PropertyOption> GetPropertyOptionByIdAsync(int propertyOptionId);
        Task<PropertyOption> AddPropertyOptionAsync(PropertyOption propertyOption);
        Task<PropertyOption> UpdatePropertyOptionAsync(int propertyOptionId, UpdatePropertyOptionDto updatePropertyOptionDto);
        Task<PropertyOption> DeletePropertyOptionAsync(int propertyOptionId);
    }
}
