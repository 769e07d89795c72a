/*
 * Contract for a client's saved addresses: list, fetch, add, update and delete. Fetch and update
 * return nullable addresses; delete returns a bool.
 */
using api.Models;

namespace api.Interfaces;

public interface IAddressRepository
{
    Task<List<Address>> GetClientAddressesAsync(int clientId);
    Task<Address?> GetAddressByIdAsync(int addressId);
    Task<Address> AddAddressAsync(Address address);
    Task<Address?> UpdateAddressAsync(Address address);
    Task<bool> DeleteAddressAsync(int addressId);
}
