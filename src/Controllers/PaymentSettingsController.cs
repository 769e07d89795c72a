/*
 * Exposes admin-only endpoints that read and replace the stored payment settings, passing each
 * request to the injected repository and wrapping its result in a 200 or 404 response.
 */
using api.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers;

[ApiController]
[Route("api/payment-settings")]
[Authorize(Policy = "AdminOnly")]
public class PaymentSettingsController : ControllerBase
{
    private readonly IPaymentSettingsRepository _repository;

    public PaymentSettingsController(IPaymentSettingsRepository repository)
    {
        _repository = repository;
    }

    [HttpGet]
    public async Task<IActionResult> Get()
    {
        var settings = await _repository.GetAsync();

        // A null from the repository is treated as no settings record, so the client gets 404 with
        // a plain-text message.
        if (settings is null)
        {
            return NotFound("Payment settings not found");
        }

        return Ok(settings);
    }

    [HttpPut]
    public async Task<IActionResult> Update(Models.PaymentSettings settings)
    {
        var updated = await _repository.UpdateAsync(settings);
        return Ok(updated);
    }
}
