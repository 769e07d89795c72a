/*
 * Returns sizes to any caller. Paging parameters are bound from the query string into
 * PagedRequestDto and passed unchanged to the repository, whose result is returned as a 200
 * response.
 */
using api.Dtos;
using api.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers;

[ApiController]
[Route("api/sizes")]
public class SizesController : ControllerBase
{
    private readonly ISizesRepository _sizesRepository;

    public SizesController(ISizesRepository sizesRepository)
    {
        _sizesRepository = sizesRepository;
    }

    [HttpGet]
    public async Task<IActionResult> GetAllSizes([FromQuery] PagedRequestDto pagedRequestDto)
    {
        var sizes = await _sizesRepository.GetAllSizesAsync(pagedRequestDto);
        
        return Ok(sizes);
    }
}
