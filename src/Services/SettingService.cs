/*
 * Reads a setting's string value by key through the repository and converts it to a typed value. A
 * missing key gives null for every type. A value that cannot be parsed gives false for bool, 0 for
 * int and decimal, and null for DateTime.
 */
using api.Interfaces;
using api.Repositories;

namespace api.Services
{
    public class SettingService : ISettingService
    {
        private readonly ISettingsRepository _repo;

        public SettingService(ISettingsRepository repo)
        {
            _repo = repo;
        }

        public async Task<string?> GetAsync(string key)
        {
            var setting = await _repo.GetSettingByKeyAsync(key);
            return setting?.SettingValue;
        }

        public async Task<bool?> GetBoolAsync(string key)
        {
            var value = await GetAsync(key);
            // bool.TryParse ignores case, so "True" gives true while "yes" or "1" give false.
            return value == null ? null : bool.TryParse(value, out var result) && result;

        }

        public async Task<int?> GetIntAsync(string key)
        {
            var value = await GetAsync(key);
            return value == null ? null : int.TryParse(value, out var result) ? result : 0;
        }

        public async Task<DateTime?> GetDateTimeAsync(string key)
        {
            var value = await GetAsync(key);
            // DateTime.TryParse without a provider uses the current culture, so the same stored
            // text can parse differently on other machines.
            return value == null ? null : DateTime.TryParse(value, out var result) ? result : null;
        }

        public async Task<decimal?> GetDecimalAsync(string key)
        {
            var value = await GetAsync(key);
            return value == null ? null : decimal.TryParse(value, out var result) ? result : 0;
        }
    }
}
