/*
 * Reads and updates the payment options record through IPaymentOptionsRepository. GET reshapes the
 * stored record so that each allowed method carries both its code and a display name from
 * PaymentMethodsData. The AdminOnly update joins the submitted codes into one comma-separated
 * string before saving.
 */
using api.Data;
using api.Dtos.PaymentOptions;
using api.Interfaces;
using api.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers
{
    [ApiController]
    [Route("api/payment-options")]
    [Authorize(Policy = "CustomerOrAdmin")]
    public class PaymentOptionsController : ControllerBase
    {
        private readonly IPaymentOptionsRepository _repo;

        public PaymentOptionsController(IPaymentOptionsRepository repo)
        {
            _repo = repo;
        }

        [HttpGet]
        public async Task<ActionResult<PaymentOptionsDto>> Get()
        {
            var options = await _repo.GetPaymentOptionsAsync();

            if (options == null)
                return NotFound("Payment options not configured.");

            // An anonymous object is serialized here, not a PaymentOptionsDto. Each name comes
            // from the first known method whose Code matches. A null code or a code with no match
            // gives a null name.
            var dto = new
            {
                IsCashOnDeliveryEnabled = options.IsCashOnDeliveryEnabled,
                IsOnlinePaymentEnabled = options.IsOnlinePaymentEnabled,
                AllowedOnlinePaymentMethods = options.AllowedMethodsList.Select(p => new
                {
                    code = p,
                    name = p == null ? null : PaymentMethodsData.Methods.FirstOrDefault(m => m.Code == p)?.Name
                })
            };

            return Ok(dto);
        }

        [HttpPost("update")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> Update([FromBody] PaymentOptionsDto dto)
        {
            if (dto == null)
                return BadRequest("Invalid request data.");

            // For example, codes ["A","B"] become "A,B", and an empty list becomes an empty
            // string.
            var options = new PaymentOptions
            {
                IsCashOnDeliveryEnabled = dto.IsCashOnDeliveryEnabled,
                IsOnlinePaymentEnabled = dto.IsOnlinePaymentEnabled,
                AllowedOnlinePaymentMethods = string.Join(",", dto.AllowedOnlinePaymentMethods)
            };

            var updated = await _repo.UpdatePaymentOptionsAsync(options);

            // The repository's return value is sent back without reshaping.
            return Ok(updated);
        }
    }
}
