/*
 * Stores property values per item type rather than per item. Each method that takes a unit id
 * looks up that item's TypeId, so all items sharing a type share one set of values. Values are
 * returned with their group property, that property's Property and the chosen option loaded. Each
 * change is saved at once.
 */
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories
{
    public class ItemsPropertiesValuesRepository : IItemsPropertiesValuesRepository
    {
        private readonly AppDbContext _context;

        public ItemsPropertiesValuesRepository(AppDbContext context)
        {
            _context = context;
        }

        public async Task<List<ItemPropertyValue>> GetItemPropertyValuesAsync(int unitId)
        {
            // Takes the TypeId of the first item with this unit id and then returns every value
            // stored for that type.
            var typeId = await _context.Items.Where(i => i.UnitId == unitId).Select(i => i.TypeId).FirstOrDefaultAsync();

            return await _context.ItemPropertyValues.Include(ipv => ipv.GroupProperty)
                                                    .ThenInclude(ipv => ipv.Property)
                                                    .Include(ipv => ipv.Option)
                                                    .Where(ipv => ipv.TypeId == typeId)
                                                    .ToListAsync();
        }

        public async Task<ItemPropertyValue?> AddItemPropertyValue(int unitId, int groupPropertyId, string value, int? optionId)
        {
            var typeId = await _context.Items.Where(i => i.UnitId == unitId).Select(i => i.TypeId).FirstOrDefaultAsync();

            var newItemPropertyValue = new ItemPropertyValue
            {
                TypeId = typeId ?? 0,
                GroupPropertyId = groupPropertyId,
                Value = value,
                OptionId = optionId
            };

            await _context.ItemPropertyValues.AddAsync(newItemPropertyValue);
            await _context.SaveChangesAsync();

            // The related data is loaded after saving so the new value comes back shaped like the
            // read method's results. The group property must load first because the next step
            // reads its Property.
            await _context.Entry(newItemPropertyValue)
                .Reference(v => v.GroupProperty)
                .LoadAsync();
            await _context.Entry(newItemPropertyValue.GroupProperty)
                .Reference(gp => gp.Property).LoadAsync();

            // With a null optionId, the Option reference stays null.
            await _context.Entry(newItemPropertyValue)
                .Reference(v => v.Option)
                .LoadAsync();

            return newItemPropertyValue;
        }

        public async Task<ItemPropertyValue?> UpdateItemPropertyValue(int itemPropertyValueId, string value, int? optionId)
        {
            var itemPropertyValue = await _context.ItemPropertyValues.Include(ipv => ipv.GroupProperty)
                                                    .ThenInclude(ipv => ipv.Property)
                                                    .Include(ipv => ipv.Option)
                                                    .Where(ipv => ipv.ItemPropertyValueId == itemPropertyValueId)
                                                    .FirstOrDefaultAsync();

            // The entity is tracked from the query, so setting the fields is enough for
            // SaveChangesAsync to write them. An unknown id returns null and saves nothing.
            if (itemPropertyValue != null)
            {
                itemPropertyValue.Value = value;
                itemPropertyValue.OptionId = optionId;

                await _context.SaveChangesAsync();
                // The option is loaded again so it is the one the new foreign key names.
                await _context.Entry(itemPropertyValue).Reference(v => v.Option).LoadAsync();
            }

            return itemPropertyValue;
        }

        public async Task<ItemPropertyValue?> DeleteItemProperty(int itemPropertyValueId)
        {
            var itemPropertyValue = await _context.ItemPropertyValues.Where(ipv => ipv.ItemPropertyValueId == itemPropertyValueId).FirstOrDefaultAsync();

            // The removed entity, or null for an unknown id, is returned so that the caller can
            // tell the two cases apart.
            if (itemPropertyValue != null)
            {
                _context.ItemPropertyValues.Remove(itemPropertyValue);
                await _context.SaveChangesAsync();
            }

            return itemPropertyValue;
        }
    }
}
