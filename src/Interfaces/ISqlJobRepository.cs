using api.Models;

namespace api.Interfaces;

public interface ISqlJobRepository
{
    Task<SqlJob?> GetSqlJobAsync();
    Task<string> CreateSyncJobAsync(int intervalSeconds);
    Task<string> DropSyncJobAsync();

}
