/*
 * Serves setting rows through an in-memory cache with a 60-minute absolute expiry per entry. The
 * full list sits under one key, and each setting has its own key. Every row read from the database
 * goes through SettingHelper.AssignValueOptions before it is cached or returned. Updating a
 * setting writes its new value and timestamp, then refreshes both the single-key entry and the
 * full-list entry, so readers of the same cache see the change before expiry.
 */
using api.Helpers;
using api.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace api.Repositories;

public class SettingsRepository : ISettingsRepository
{
    private readonly AppDbContext _context;
    private readonly IMemoryCache _cache;
    
    public SettingsRepository(AppDbContext context, IMemoryCache cache)
    {
        _context = context;
        _cache = cache;
    }
    
    // cacheability
    public async Task<List<Setting>> GetAllSettingsAsync()
    {
        return await _cache.GetOrCreateAsync("all_settings", async entry =>
        {
            entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(60);
            var settings = await _context.Settings.AsNoTracking().ToListAsync();
            foreach (Setting setting in settings)
            {
                SettingHelper.AssignValueOptions(setting);
            }
            
            return settings;
        });
    }

    public async Task<Setting?> GetSettingByKeyAsync(string key)
    {
        var cacheKey = $"setting_{key}";
        if (_cache.TryGetValue(cacheKey, out Setting cachedSetting))
        {
            return cachedSetting;
        }

        var setting = await _context.Settings.AsNoTracking().FirstOrDefaultAsync(s => s.SettingKey == key);
        if (setting != null)
        {
            SettingHelper.AssignValueOptions(setting);
        }
        
        // The result is cached even when it is null, so a missing key is not queried again until
        // the entry expires.
        _cache.Set(cacheKey, setting, TimeSpan.FromMinutes(60));
        return setting;
    }

    public async Task<Setting?> UpdateSettingAsync(string key, object value)
    {
        var existingSetting = await _context.Settings.FirstOrDefaultAsync(s => s.SettingKey == key);
        if (existingSetting == null)
        {
            return null;
        }

        // The value is stored as its ToString text.
        existingSetting.SettingValue = value.ToString()!;
        existingSetting.UpdatedAt = DateTime.UtcNow;

        _context.Settings.Update(existingSetting);
        await _context.SaveChangesAsync();

        SettingHelper.AssignValueOptions(existingSetting);
        
        _cache.Set($"setting_{key}", existingSetting, TimeSpan.FromMinutes(60));
        
        
        // The full list is reloaded from the database rather than patched, so the cached list
        // matches the table after the save.
        var allSettings = await _context.Settings.AsNoTracking().ToListAsync();
        foreach (Setting setting in allSettings)
        {
            SettingHelper.AssignValueOptions(setting);
        }
        
        _cache.Set("all_settings", allSettings, TimeSpan.FromMinutes(60));
        
        return existingSetting;
    }
    
}
