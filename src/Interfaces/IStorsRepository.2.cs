using api.Models;

namespace api.Interfaces
{
    public interface IStorsRepository
    {
        Task<List<Stor>> GetAllStores();

        /// <summary>
        /// Only the stopped flag can be changed; null is returned when no store matches.
        /// </summary>
        Task<Stor?> UpdateStorDetails(int storId, bool isStopped);
    }
}
