/*
 * Reports whether creating a payment succeeded, with a message and optional session.
 */
namespace api.Dtos.Payment
{
    public class CreatePaymentResult
    {
        public bool Success { get; set; }
        public string Message { get; set; } = string.Empty;
        public KashierSessionDto? Data { get; set; }
    }
}
