/*
 * Declares one async call that returns PriceClass records as a list.
 */
using api.Models;

namespace api.Interfaces
{
    public interface IPriceClassesRepository
    {
        Task<List<PriceClass>> GetAllAsync();
    }
}
