/*
 * Declares a read of every store as a list; the interface is partial.
 */
using api.Models;

namespace api.Interfaces;

public partial interface IStorsRepository
{
    Task<List<Stor>> GetAllStores();
}
