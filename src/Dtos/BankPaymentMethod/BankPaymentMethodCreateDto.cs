/*
 * Input pairing a bank id with a payment method code.
 */
namespace api.Dtos.BankPaymentMethod
{
    public class BankPaymentMethodCreateDto
    {
        public int BankId { get; set; }
        public string PaymentMethodCode { get; set; } = null!;
    }
}
