/*
 * Exposes GET api/tawla, returning every record from ITawlaRepository.GetAllAsync with no
 * filtering, paging or authorization attribute.
 */
using api.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers;

[ApiController]
[Route("api/tawla")]
public class TawlaController : ControllerBase
{
    private readonly ITawlaRepository _repo;

    public TawlaController(ITawlaRepository repo)
    {
        _repo = repo;
    }

    [HttpGet]
    public async Task<IActionResult> GetAll()
    {
        var tawlaItems =  await _repo.GetAllAsync();
        return Ok(tawlaItems);
    }
}
