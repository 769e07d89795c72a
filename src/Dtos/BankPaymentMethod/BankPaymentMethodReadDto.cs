/*
 * Output row linking a bank to a payment method's code and name.
 */
namespace api.Dtos.BankPaymentMethod
{
    public class BankPaymentMethodReadDto
    {
        public int Id { get; set; }
        public int BankId { get; set; }
        public string PaymentMethodCode { get; set; } = null!;
        public string PaymentMethodName { get; set; } = null!;
    }
}
