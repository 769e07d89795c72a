using api.Models;

namespace api.Interfaces;

public interface IStorsRepository
{
    Task<List<Stor>> GetAllStores();
    Task<Stor?> UpdateStorDetails(int storId, bool isStopped);
}
