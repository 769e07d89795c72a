/*
 * Lets administrators read, create and drop a linked server through ILinkedServerRepository. The
 * class-level AdminOnly policy covers every action. The read answers 404 when the repository
 * returns null. Create and drop turn any thrown exception into a 500 response that carries the
 * exception message.
 */
using api.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers
{
    [ApiController]
    [Route("api/linked-server")]
    [Authorize(Policy = "AdminOnly")]
    public class LinkedServerController : ControllerBase
    {
        private readonly ILinkedServerRepository _linkedServerRepository;

        public LinkedServerController(ILinkedServerRepository linkedServerRepository)
        {
            _linkedServerRepository = linkedServerRepository;
        }

        [HttpGet]
        public async Task<IActionResult> GetLinkedServer()
        {
            var linkedServer = await _linkedServerRepository.GetLinkedServerAsync();
            if (linkedServer == null)
            {
                return NotFound("Linked server not found.");
            }
            return Ok(linkedServer);
        }


        [HttpPost]
        public async Task<IActionResult> CreateLinkedServer()
        {
            try
            {
                // Whatever result the repository produces is returned with 200. Only the exception
                // path is shaped here, and drop below follows the same pattern.
                var result = await _linkedServerRepository.CreateLinkedServerAsync();
                return Ok(result);
            }
            catch (Exception ex)
            {
                return StatusCode(500, $"Internal server error: {ex.Message}");
            }
        }

        [HttpDelete]
        public async Task<IActionResult> DropLinkedServer()
        {
            try
            {
                var result = await _linkedServerRepository.DropLinkedServerAsync();
                return Ok(result);
            }
            catch (Exception ex)
            {
                return StatusCode(500, $"Internal server error: {ex.Message}");
            }
        }
    }
}
