/*
 * Declares async setting lookups by string key, returning nullable string, bool, int, DateTime or
 * decimal.
 */
namespace api.Interfaces
{
    public interface ISettingService
    {
        Task<string?> GetAsync(string key);
        Task<bool?> GetBoolAsync(string key);
        Task<int?> GetIntAsync(string key);
        Task<DateTime?> GetDateTimeAsync(string key);
        Task<decimal?> GetDecimalAsync(string key);
    }
}
