/*
 * Joins a Bank, through BankId and the Bank reference, to an optional payment method code.
 */
namespace api.Models
{
    public class BankPaymentMethod
    {
        public int Id { get; set; }
        public int BankId { get; set; }
        public string? PaymentMethodCode { get; set; }

        public Bank Bank { get; set; }
    }
}
