/*
 * Extends the partial interface with an async isStopped update by storId, returning a nullable
 * Stor.
 */
using api.Models;

namespace api.Interfaces
{
    public partial interface IStorsRepository
    {
        Task<Stor?> UpdateStorDetails(int storId, bool isStopped);
    }
}
