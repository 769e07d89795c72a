/*
 * Exposes key-value application settings. Anyone can list them or fetch one by key, while admins
 * can change a value or run the seeder. Entities are mapped to DTOs with ToDto, and a lookup or
 * update of an unknown key returns 404 with a JSON message.
 */
using api.Dtos.Setting;
using api.Mappers;
using api.Models;
using api.Repositories;
using api.Seeders;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers;

[ApiController]
[Route("api/settings")]
public class SettingsController : ControllerBase
{
    private readonly ISettingsRepository _settingsRepository;
    private readonly SettingsSeeder _settingsSeeder;

    public SettingsController(ISettingsRepository settingsRepository, SettingsSeeder settingsSeeder)
    {
        _settingsRepository = settingsRepository;
        _settingsSeeder = settingsSeeder;
    }

    [HttpGet]
    public async Task<IActionResult> GetAllSettings()
    {
        var settings = await _settingsRepository.GetAllSettingsAsync();
        
        // ToList runs the mapping right away, so the response holds a materialised list.
        var settingsDto = settings.Select(s => s.ToDto()).ToList();
        
        return Ok(settingsDto);
    }
    
    [HttpGet("{key}")]
    public async Task<IActionResult> GetSettingByKey(string key)
    {
        var setting = await _settingsRepository.GetSettingByKeyAsync(key);

        if (setting == null)
            return NotFound(new { message = $"Setting with key '{key}' not found." });

        return Ok(setting.ToDto());
    }
    
    [HttpPut("{key}")]
    [Authorize(Policy = "AdminOnly")]
    public async Task<IActionResult> UpdateSetting([FromRoute] string key, [FromBody] UpdateSettingDto updateSettingDto)
    {
        // Only the value is taken from the DTO, and the key always comes from the route. A null
        // result is treated as an unknown key.
        Setting setting = await _settingsRepository.UpdateSettingAsync(key, updateSettingDto.SettingValue);

        if (setting == null)
            return NotFound(new { message = $"Setting with key '{key}' not found." });

        return Ok(setting.ToDto());
    }
    
    [HttpPost("seed")]
    [Authorize(Policy = "AdminOnly")]
    public async Task<IActionResult> SeedSettings()
    {
        // The count in the message is the size of the collection that SeedAsync returns.
        var settings = await _settingsSeeder.SeedAsync();
        
        return Ok(new { message = $"{settings.Count} settings added.", Settings = settings.Select(s => s.ToDto()).ToList()});
    }
}
