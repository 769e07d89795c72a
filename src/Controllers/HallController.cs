/*
 * Returns every hall as an unpaged list from a single repository call; the controller has no
 * authorization attribute.
 */
using api.Interfaces;
using api.Models;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers
{
    [ApiController]
    [Route("api/hall")]
    public class HallController : ControllerBase
    {
        private IHallRepository _repo;

        public HallController(IHallRepository repo)
        {
            _repo = repo;
        }

        [HttpGet]
        public async Task<IActionResult> GetAll()
        {
            List<Hall> halls = await _repo.GetAllAsync();
            return Ok(halls);
        }
    }
}
