/*
 * Reads and writes a client's addresses through AppDbContext. Reads skip change tracking and load
 * country, state and city. Adding or updating an address as default clears the flag on that
 * client's other addresses, so the last address set as default becomes the only one. Deleting an
 * address never moves the default to another address.
 */
using api.Interfaces;

using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories
{
    public class AddressRepository : IAddressRepository
    {
        private readonly AppDbContext _context;

        public AddressRepository(AppDbContext context)
        {
            _context = context;
        }

        public async Task<List<Address>> GetClientAddressesAsync(int clientId)
        {
            // Sorting IsDefault descending puts the default address first, and the remaining
            // addresses follow oldest first.
            return await _context.Addresses
                .AsNoTracking()
                .Include(a => a.Country)
                .Include(a => a.State)
                .Include(a => a.City)
                .Where(a => a.ClientId == clientId)
                    .OrderByDescending(a => a.IsDefault)
                    .ThenBy(a => a.CreatedAt)
                    .ToListAsync();
        }
        public async Task<Address?> GetAddressByIdAsync(int addressId)
        {
            return await _context.Addresses
                .AsNoTracking()
                .Include(a => a.Country)
                .Include(a => a.State)
                .Include(a => a.City)
                .FirstOrDefaultAsync(a => a.AddressId == addressId);
        }

        public async Task<Address> AddAddressAsync(Address address)
        {
            address.CreatedAt = DateTime.UtcNow;

            // A client's first address always becomes the default, whatever IsDefault the caller
            // passed.
            var anyExisting = await _context.Addresses
            .AnyAsync(a => a.ClientId == address.ClientId);
            if (!anyExisting)
            {
                address.IsDefault = true;
            }
            _context.Addresses.Add(address);
            // Saving first gives the new row its AddressId, which the next query uses to leave it
            // out when it clears the other defaults.
            await _context.SaveChangesAsync();


            if (address.IsDefault)
            {
                var others = await _context.Addresses
                    .Where(a => a.ClientId == address.ClientId && a.AddressId != address.AddressId)
                    .ToListAsync();

                foreach (var other in others)
                {
                    other.IsDefault = false;
                }

                await _context.SaveChangesAsync();
            }

            return address;
        }

        public async Task<Address?> UpdateAddressAsync(Address address)
        {
            // FindAsync returns a tracked entity. ClientId is not copied from the input, so an
            // update cannot move an address to another client.
            var existing = await _context.Addresses.FindAsync(address.AddressId);
            if (existing == null)
                return null;

            existing.FullName = address.FullName;
            existing.PhoneNumber = address.PhoneNumber;
            existing.CountryId = address.CountryId;
            existing.StateId = address.StateId;
            existing.CityId = address.CityId;
            existing.StreetAddress = address.StreetAddress;
            existing.Notes = address.Notes;
            existing.IsDefault = address.IsDefault;
            existing.UpdatedAt = DateTime.UtcNow;

            // If this one is being set to default, unset others
            if (address.IsDefault)
            {
                // This filters on the stored ClientId. ForEachAsync loads and changes tracked
                // rows, and the save below writes them together with the edited address.
                var others = _context.Addresses
                    .Where(a => a.ClientId == existing.ClientId && a.AddressId != existing.AddressId);

                await others.ForEachAsync(a => a.IsDefault = false);
            }

            await _context.SaveChangesAsync();
            return existing;
        }
        public async Task<bool> DeleteAddressAsync(int addressId)
        {
            // An unknown id returns false without touching the database.
            var address = await _context.Addresses.FindAsync(addressId);
            if (address == null) return false;

            _context.Addresses.Remove(address);
            await _context.SaveChangesAsync();

            return true;
        }

    }
}
