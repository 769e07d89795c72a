/*
 * Declares paged client listing with an optional search query, lookup by client id, and an update
 * of the account-report flag that returns a nullable ClientInfo.
 */
using api.Dtos;
using api.Models;

namespace api.Repositories
{
    public interface IClientsRepository
    {
        Task<PaginatedList<ClientInfo>> GetAllClientsAsync(int pageNumber, int pageSize, string? searchQuery = "");
        Task<ClientInfo> GetClientByIdAsync(int clientId);
        Task<ClientInfo?> UpdateClientAccountReportPower(int clientId, bool hasAccountReport);
    }
}
