/*
 * Declares async read and update of a single PaymentOptions object.
 */
using api.Models;

namespace api.Interfaces
{
    public interface IPaymentOptionsRepository
    {
        Task<PaymentOptions> GetPaymentOptionsAsync();
        Task<PaymentOptions> UpdatePaymentOptionsAsync(PaymentOptions options);
    }
}
