/*
 * Starts online payments for customers and receives webhook callbacks, delegating both to
 * IPaymentService. Creation copies the form request into CreatePaymentRequest, taking the client
 * id from the token. The webhook reaches ConfirmPayment only after the x-kashier-signature header
 * is present and ValidateSignature accepts it. A missing or rejected signature gives 401.
 */
using api.Dtos.Oper;
using api.Dtos.Payment;
using api.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace api.Controllers
{
    [ApiController]
    [Route("api/payment")]
    public class PaymentController : ControllerBase
    {
        private readonly IPaymentService _paymentService;

        public PaymentController(IPaymentService paymentService)
        {
            _paymentService = paymentService;
        }

        [HttpPost("create")]
        [Authorize(Policy = "CustomerOnly")]
        public async Task<IActionResult> CreatePayment([FromForm] CreatePaymentWithImageRequest request)
        {

            var clientIdClaim = User.FindFirst(ClaimTypes.NameIdentifier)?.Value;
            // int.Parse throws when the NameIdentifier claim is absent, since the null-conditional
            // above leaves clientIdClaim null.
            int clientId = int.Parse(clientIdClaim);

            var req = new CreatePaymentRequest()
            {
                ClientId = clientId,
                AddressId = request.PaymentRequest.AddressId,
                MerchantRedirect = request.PaymentRequest.MerchantRedirect,
                LocationCode = request.PaymentRequest.LocationCode,
                LocationName = request.PaymentRequest.LocationName,
                Notes = request.PaymentRequest.Notes
            };

            var result = await _paymentService.CreatePaymentSession(req, request.Image);
            // A failed session returns 400 with the service's message. On success the whole result
            // object is returned.
            if (!result.Success)
                return BadRequest(new { message = result.Message });

            return Ok(result);
        }

        /// <summary>
        /// No Authorize attribute is applied to this action. Whether it proceeds depends on the
        /// signature check below.
        /// </summary>
        [HttpPost("webhook")]
        public async Task<IActionResult> HandleWebhook([FromBody] WebHookRequest request)
        {
            // FirstOrDefault gives null when the header is absent. The empty check then makes
            // validSignature false without calling the service.
            var signature = Request.Headers["x-kashier-signature"].FirstOrDefault();
            var validSignature = string.IsNullOrEmpty(signature) == false;

            if (validSignature)
            {
                validSignature = await _paymentService.ValidateSignature(request, signature);
            }

            if (!validSignature)
                return Unauthorized();

            try
            {
                // Any exception thrown during confirmation becomes a 400 carrying its message.
                await _paymentService.ConfirmPayment(request);
                return Ok("Payment confirmed");
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }
    }
}
