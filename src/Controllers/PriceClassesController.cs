/*
 * Serves the full list of price classes to admins only, returning whatever the repository's
 * GetAllAsync yields as a 200 response with no mapping or filtering.
 */
using api.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers;

[ApiController]
[Route("api/price-classes")]
[Authorize(Policy = "AdminOnly")]
public class PriceClassesController : ControllerBase
{
    private readonly IPriceClassesRepository _repository;

    public PriceClassesController(IPriceClassesRepository repository)
    {
        _repository = repository;
    }

    [HttpGet]
    public async Task<IActionResult> GetAll()
    {
        var priceClasses = await _repository.GetAllAsync();

        return Ok(priceClasses );
    }
}
