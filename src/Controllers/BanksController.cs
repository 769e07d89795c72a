/*
 * Gives admins a read-only list of all banks, returning the repository's objects directly without
 * a DTO mapper.
 */
using System.Security.Claims;
using api.Extensions;
using api.Helpers;
using api.Interfaces;
using api.Mappers;
using api.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers
{
    [ApiController]
    [Route("api/banks")]
    [Authorize(Policy = "AdminOnly")]
    public class BanksController : ControllerBase
    {
        private readonly IBankRepository _repo;

        public BanksController(IBankRepository repo)
        {
            _repo = repo;
        }

        [HttpGet]
        public async Task<IActionResult> GetAll()
        {
            var banks = await _repo.GetAllAsync();
            return Ok(banks);
        }
    }
}
