/*
 * Declares async Kind listing with an optional group id and a switch to include stopped kinds.
 */
using api.Models;

namespace api.Repositories
{
    public interface IKindsRepository
    {
        Task<List<Kind>> GetAllKindsAsync(int? groupId = null, bool includeStopped = false);
    }
}
