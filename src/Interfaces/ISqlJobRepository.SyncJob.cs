/*
 * Extends the partial interface with async sync-job creation, given seconds, and removal, both
 * returning strings.
 */
using api.Models;

namespace api.Interfaces
{
    public partial interface ISqlJobRepository
    {
        Task<string> CreateSyncJobAsync(int intervalSeconds);
        Task<string> DropSyncJobAsync();
    }
}
