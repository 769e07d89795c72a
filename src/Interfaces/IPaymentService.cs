/*
 * Declares payment calls: creating a session from a request with an optional image file, and
 * confirming and signature-checking webhook requests.
 */
using api.Dtos.Payment;
using Microsoft.AspNetCore.Http;

namespace api.Interfaces
{
    public interface IPaymentService
    {
        Task<CreatePaymentResult> CreatePaymentSession(CreatePaymentRequest createPaymentRequest, IFormFile? image = null);
        Task ConfirmPayment(WebHookRequest webHookRequest);
        Task<bool> ValidateSignature(WebHookRequest request, string receivedSignature);
    }
}
