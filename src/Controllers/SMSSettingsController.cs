/*
 * Lets admins read and replace the SMS gateway settings. Fields are copied by hand between the
 * SMSSettings model and SMSSettingDto in both directions rather than through a mapper.
 */
using api.Dtos.Setting;
using api.Dtos.SMS;
using api.Interfaces;
using api.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers;

[ApiController]
[Route("api/sms-settings")]
public class SMSSettingsController : ControllerBase
{
    private readonly ISMSSettingsRepository _repo;

    public SMSSettingsController(ISMSSettingsRepository repo)
    {
        _repo = repo;
    }

    [HttpGet]
    [Authorize(Policy = "AdminOnly")]
    public async Task<IActionResult> GetSettings()
    {
        var settings = await _repo.GetSMSSettingsAsync();

        // A missing record yields 404 with a JSON message object rather than plain text.
        if (settings == null)
            return NotFound(new { message = "SMS settings not found" });

        // map model → dto
        var dto = new SMSSettingDto
        {
            Username = settings.Username,
            Password = settings.Password,
            SenderId = settings.SenderId,
            UseSmsVerification = settings.UseSmsVerification
        };

        return Ok(dto);
    }

    [HttpPut]
    [Authorize(Policy = "AdminOnly")]
    public async Task<IActionResult> UpdateSettings([FromBody] SMSSettingDto dto)
    {
        // [ApiController] already rejects invalid models with 400 before the action runs, so this
        // check matters only if that automatic behaviour is turned off.
        if (!ModelState.IsValid)
            return BadRequest(ModelState);

        var model = new SMSSettings
        {
            Username = dto.Username,
            Password = dto.Password,
            SenderId = dto.SenderId,
            UseSmsVerification = dto.UseSmsVerification
        };

        var updated = await _repo.UpdateSMSSettingsAsync(model);

        return Ok(updated);
    }
}
