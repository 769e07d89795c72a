/*
 * Contract for listing a bank's payment methods, adding one, and deleting by id.
 */
using api.Models;

namespace api.Interfaces;

public interface IBankPaymentMethodRepository
{
    Task<List<BankPaymentMethod>> GetByBankIdAsync(int bankId);
    Task<BankPaymentMethod> AddAsync(BankPaymentMethod entity);
    Task<bool> DeleteAsync(int id);
}
