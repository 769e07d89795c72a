/*
 * Lets admins list the payment methods linked to a bank, add a method and remove one by id. DTOs
 * are turned into entities and back through mapper extension methods. The repository does the
 * storage.
 */
using System.Security.Claims;
using api.Dtos.BankPaymentMethod;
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
    [Route("api/bank-payment-methods")]
    [Authorize(Policy = "AdminOnly")]
    public class BankPaymentMethodsController : ControllerBase
    {
        private readonly IBankPaymentMethodRepository _repo;

        public BankPaymentMethodsController(IBankPaymentMethodRepository repo)
        {
            _repo = repo;
        }

        // GET /api/bank-payment-methods/{bankId}
        [HttpGet("{bankId}")]
        public async Task<IActionResult> Get(int bankId)
        {
            // An unknown bankId or a bank with no methods gives an empty list, not a 404.
            var methods = await _repo.GetByBankIdAsync(bankId);
            var dto = methods.Select(r => r.ToReadDto());
            return Ok(dto);
        }

        // POST /api/bank-payment-methods
        [HttpPost]
        public async Task<IActionResult> Create(BankPaymentMethodCreateDto dto)
        {
            try
            {
                // An InvalidOperationException from either the mapping or the repository becomes a
                // 400 with the exception message; any other exception passes through.
                var entity = dto.ToEntity();
                var added = await _repo.AddAsync(entity);
                // If the repository returns null, the response is 200 with no DTO.
                return Ok(added?.ToReadDto());
            }
            catch (InvalidOperationException ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> Delete(int id)
        {
            // DeleteAsync returning false, for example for an id with no row, becomes 404.
            var ok = await _repo.DeleteAsync(id);
            if (!ok)
                return NotFound();

            return NoContent();
        }
    }
}
