/*
 * Provides create, read, update and delete access to property option rows. Reads eagerly load each
 * option's group property and that group's property, so callers can use both without further
 * queries. Update and delete return null when the id has no row, and every write is saved
 * immediately.
 */
using api.Dtos.PropertyOption;
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories;

public class PropertiesOptionsRepository : IPropertiesOptionsRepository
{
    private readonly AppDbContext _context;

    public PropertiesOptionsRepository(AppDbContext context)
    {
        _context = context;
    }

    public async Task<List<PropertyOption>> GetAllPropertiesOptionsAsync(int? groupPropertyId = null)
    {
        IQueryable<PropertyOption> propertiesOptionsQuery = _context.PropertiesOptions
            .Include(p => p.GroupProperty)
            .ThenInclude(g => g.Property);

        // A null groupPropertyId returns options from all groups; a value keeps only the options
        // of that group.
        if (groupPropertyId.HasValue)
        {
            propertiesOptionsQuery = propertiesOptionsQuery.Where(p => p.GroupPropertyId == groupPropertyId.Value);
        }

        return await propertiesOptionsQuery.ToListAsync();
    }

    public async Task<PropertyOption?> GetPropertyOptionByIdAsync(int propertyOptionId)
    {
        return await _context.PropertiesOptions
            .Include(p => p.GroupProperty)
            .ThenInclude(g => g.Property)
            .FirstOrDefaultAsync(p => p.OptionId == propertyOptionId);
    }

    public async Task<PropertyOption> AddPropertyOptionAsync(PropertyOption propertyOption)
    {
        await _context.PropertiesOptions.AddAsync(propertyOption);
        await _context.SaveChangesAsync();
        return propertyOption;
    }

    public async Task<PropertyOption?> UpdatePropertyOptionAsync(int propertyOptionId, UpdatePropertyOptionDto updatePropertyOptionDto)
    {
        var existingPropertyOption = await _context.PropertiesOptions.FindAsync(propertyOptionId);
        if (existingPropertyOption == null)
        {
            return null;
        }
                
        // Only Value changes, and the DTO value is stored through ToString, so the column holds
        // its text form.
        existingPropertyOption.Value = updatePropertyOptionDto.Value.ToString();
        
        _context.PropertiesOptions.Update(existingPropertyOption);
        await _context.SaveChangesAsync();
        return existingPropertyOption;
    }

    public async Task<PropertyOption?> DeletePropertyOptionAsync(int propertyOptionId)
    {
        var propertyOption = await _context.PropertiesOptions.FindAsync(propertyOptionId);
        if (propertyOption != null)
        {
            _context.PropertiesOptions.Remove(propertyOption);
            await _context.SaveChangesAsync();
            // The removed entity is returned so callers can still read its fields after deletion.
            return propertyOption;
        }

        return null;
    }
}
