/*
 * HTTP endpoints at api/stors backed by IStorsRepository. The list endpoint carries no
 * authorization attribute, while updating a store requires the AdminOnly policy.
 */
using api.Dtos.Stor;
using api.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers;

[ApiController]
[Route("api/stors")]
public class StorsController : ControllerBase
{
    private readonly IStorsRepository _storsRepository;

    public StorsController(IStorsRepository storsRepository)
    {
        _storsRepository = storsRepository;
    }

    [HttpGet]
    public async Task<IActionResult> GetAllStors()
    {
        var result = await _storsRepository.GetAllStores();
        return Ok(result);

    }

    /// <summary>
    /// Uses POST to api/stors/{storId}; only IsStopped is taken from the body, and a null
    /// repository result becomes 404.
    /// </summary>
    [HttpPost("{storId}")]
    [Authorize(Policy = "AdminOnly")]
    public async Task<IActionResult> UpdateStorDetails([FromRoute] int storId, [FromBody] UpdateStorDetails updateStorDetails)
    {
        var result = await _storsRepository.UpdateStorDetails(storId, updateStorDetails.IsStopped);    
        if(result is null)
        {
            return NotFound("Stor is not found");
        }
        return Ok(result);

    }
}
