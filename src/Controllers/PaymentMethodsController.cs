/*
 * Returns the static payment method list from PaymentMethodsData.Methods to administrators. No
 * service or repository is involved, so the constructor takes no dependencies.
 */
using api.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers
{
    [ApiController]
    [Route("api/payment-methods")]
    [Authorize(Policy = "AdminOnly")]
    public class PaymentMethodsController : ControllerBase
    {
        public PaymentMethodsController()
        {
        }

        // GET api/payment-methods
        [HttpGet]
        public IActionResult GetAll()
        {
            var methods = PaymentMethodsData.Methods;
            return Ok(methods);
        }
    }
}
