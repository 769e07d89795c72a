/*
 * Declares async get and update of a single PaymentSettings object.
 */
using api.Models;

namespace api.Interfaces
{
    public interface IPaymentSettingsRepository
    {
        Task<PaymentSettings> GetAsync();
        Task<PaymentSettings> UpdateAsync(PaymentSettings settings);
    }
}
