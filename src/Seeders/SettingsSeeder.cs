/*
 * Inserts any default settings missing from the database, then refreshes the in-memory cache for
 * 60 minutes: each new setting under its own key, and the full list under "all_settings". Existing
 * rows are matched by SettingKey only and are never updated. The method returns only the settings
 * it inserted.
 */
using api.Constants;
using api.Helpers;
using api.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace api.Seeders
{
    public class SettingsSeeder
    {
        private readonly AppDbContext _context;
        private readonly IMemoryCache _cache;

        public SettingsSeeder(AppDbContext context, IMemoryCache cache)
        {
            _context = context;
            _cache = cache;
        }

        public async Task<List<Setting>> SeedAsync()
        {
            // Detaches every tracked entity so the single SaveChangesAsync below persists only the
            // settings added in this call.
            _context.ChangeTracker.Clear();
            var addedSettings = new List<Setting>();

            foreach (var defaultSetting in Constants.Settings.DefaultSettings.All)
            {
                // Runs one query per default setting; a row with a matching key counts as present
                // whatever its value.
                var exists = await _context.Settings
                    .AnyAsync(s => s.SettingKey == defaultSetting.SettingKey);

                if (!exists)
                {
                    var newSetting = new Setting
                    {
                        SettingKey = defaultSetting.SettingKey,
                        SettingName = defaultSetting.SettingName,
                        SettingValue = defaultSetting.SettingValue,
                        ValueType = defaultSetting.ValueType,
                        UiType = defaultSetting.UiType,
                        UpdatedAt = DateTime.UtcNow
                    };

                    await _context.Settings.AddAsync(newSetting);
                    addedSettings.Add(newSetting);
                }
            }

            // Called once after the loop, even when nothing was added.
            await _context.SaveChangesAsync();

            foreach (var setting in addedSettings)
            {
                // Runs after the save, so whatever AssignValueOptions sets is not part of this
                // save but is present on the objects placed in the cache.
                SettingHelper.AssignValueOptions(setting);
            }

            foreach (var setting in addedSettings)
            {
                // The key is "setting_" plus the setting key; for example, key site_name is cached
                // as setting_site_name.
                _cache.Set($"setting_{setting.SettingKey}", setting, TimeSpan.FromMinutes(60));
            }

            // Update all_settings cache
            var allSettings = await _context.Settings.AsNoTracking().ToListAsync();

            // The list is reloaded without tracking, so it holds both pre-existing and newly added
            // rows, and each is given value options before caching.
            foreach (var setting in allSettings)
            {
                SettingHelper.AssignValueOptions(setting);
            }

            // Replaces the whole cached list with the table as it was just read.
            _cache.Set($"all_settings", allSettings, TimeSpan.FromMinutes(60));

            // Returns an empty list when every default was already present.
            return addedSettings;
        }
    }
}
