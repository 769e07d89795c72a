/*
 * Declares async listing of Setting records, lookup by string key, and update of a key with an
 * object value.
 */
using api.Models;

namespace api.Repositories
{
    public interface ISettingsRepository
    {
        Task<List<Setting>> GetAllSettingsAsync();
        Task<Setting> GetSettingByKeyAsync(string key);
        Task<Setting> UpdateSettingAsync(string key, object value);
    }
}
