/*
 * Provides create, read, update and delete access to property rows, looked up by primary key
 * through FindAsync. Each write is saved immediately, and update and delete return null when no
 * row has the id.
 */
using api.Dtos.Property;
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories;

public class PropertiesRepository : IPropertiesRepository
{
    private readonly AppDbContext _context;

    public PropertiesRepository(AppDbContext context)
    {
        _context = context;
    }
    
    public async Task<List<Property>> GetAllPropertiesAsync()
    {
        return await _context.Properties.ToListAsync();
    }

    public async Task<Property?> GetPropertyByIdAsync(int propertyId)
    {
        // FindAsync can return an entity already tracked by this context without querying the
        // database.
        return await _context.Properties.FindAsync(propertyId);
    }

    public async Task<Property> AddPropertyAsync(Property property)
    {
        await _context.Properties.AddAsync(property);
        await _context.SaveChangesAsync();
        return property;
    }

    public async Task<Property?> UpdatePropertyAsync(int propertyId, UpdatePropertyDto updatePropertyDto)
    {
        var existingProperty = await _context.Properties.FindAsync(propertyId);
        if (existingProperty == null)
        {
            return null;
        }

        // Null DTO fields keep the stored values, so a partial update changes only the fields
        // supplied; for example, a null Name with a new PropertyType changes just the type.
        existingProperty.Name = updatePropertyDto.Name ?? existingProperty.Name;
        existingProperty.PropertyType = updatePropertyDto.PropertyType ?? existingProperty.PropertyType;

        _context.Properties.Update(existingProperty);
        await _context.SaveChangesAsync();
        return existingProperty;
    }

    public async Task<Property?> DeletePropertyAsync(int propertyId)
    {
        var property = await _context.Properties.FindAsync(propertyId);
        if (property != null)
        {
            _context.Properties.Remove(property);
            await _context.SaveChangesAsync();
            return property;
        }

        return null;
    }
}
