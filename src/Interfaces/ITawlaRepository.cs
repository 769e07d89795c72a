/*
 * Contract returning all Tawla records, used by the GET in TawlaController.
 */
using api.Models;

namespace api.Interfaces
{
    public interface ITawlaRepository
    {
        Task<List<Tawla>> GetAllAsync();
    }
}
