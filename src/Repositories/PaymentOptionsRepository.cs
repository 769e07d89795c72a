/*
 * Keeps one payment options row and treats the first row found as the only one. Reading creates
 * and saves a default row when none exists, so callers always get an entity back. Updating copies
 * the three settable fields onto that row. When online method codes are dropped from the allowed
 * list, it also deletes the bank payment method rows tied to those codes, in the same save.
 */
using api.Data;
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories;

public class PaymentOptionsRepository : IPaymentOptionsRepository
{
    private readonly AppDbContext _context;

    public PaymentOptionsRepository(AppDbContext context)
    {
        _context = context;
    }

    public async Task<PaymentOptions?> GetPaymentOptionsAsync()
    {
        var paymentOptions = await _context.PaymentOptions.FirstOrDefaultAsync();
        if (paymentOptions != null)
            return paymentOptions;
        // Defaults enable cash on delivery, disable online payment and allow every method code
        // from PaymentMethodsData, joined with commas; for example, codes A and B give "A,B".
        var defaults = new PaymentOptions
        {
            IsCashOnDeliveryEnabled = true,
            IsOnlinePaymentEnabled = false,
            AllowedOnlinePaymentMethods = string.Join(",", PaymentMethodsData.Methods.Select(p => p.Code).ToList().ToArray())
        };
        _context.PaymentOptions.Add(defaults);
        await _context.SaveChangesAsync();
        return defaults;
    }

    public async Task<PaymentOptions?> UpdatePaymentOptionsAsync(PaymentOptions options)
    {
        var existing = await _context.PaymentOptions.FirstOrDefaultAsync();
        if (existing == null)
        {
            existing = new PaymentOptions();
            _context.PaymentOptions.Add(existing);
        }

        // Check for removed methods
        var newMethods = options.AllowedMethodsList;
        var oldMethods = existing.AllowedMethodsList;
        // Codes that were allowed before but are absent now; for example, old A,B and new A yields
        // B.
        var removedMethods = oldMethods.Where(m => !newMethods.Contains(m)).ToList();

        if (removedMethods.Count != 0)
        {
            // All bank payment method rows are loaded and filtered in memory. The removals are
            // saved together with the field updates below.
            var bankPms = await _context.BankPaymentMethods.ToListAsync();
            var bankPmsToRemove = bankPms.Where(x => removedMethods.Contains(x.PaymentMethodCode)).ToList();
            if (bankPmsToRemove.Count > 0)
            {
                _context.BankPaymentMethods.RemoveRange(bankPmsToRemove);
            }
        }

        existing.IsCashOnDeliveryEnabled = options.IsCashOnDeliveryEnabled;
        existing.IsOnlinePaymentEnabled = options.IsOnlinePaymentEnabled;
        existing.AllowedOnlinePaymentMethods = options.AllowedOnlinePaymentMethods;
        await _context.SaveChangesAsync();
        return existing;
    }
}
