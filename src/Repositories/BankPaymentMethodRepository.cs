/*
 * Stores which payment methods each bank offers. It refuses a method code that another bank
 * already holds or that the payment options do not list as allowed.
 */
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories
{
    public class BankPaymentMethodRepository : IBankPaymentMethodRepository
    {
        private AppDbContext _context;
        private IPaymentOptionsRepository _paymentOptionsRepo;

        public BankPaymentMethodRepository(AppDbContext context, IPaymentOptionsRepository paymentOptionsRepo)
        {
            _context = context;
            _paymentOptionsRepo = paymentOptionsRepo;
        }

        public async Task<List<BankPaymentMethod>> GetByBankIdAsync(int bankId)
        {
            return await _context.BankPaymentMethods
                .Where(x => x.BankId == bankId)
                .ToListAsync();
        }

        /// <summary>
        /// Both checks throw InvalidOperationException before anything is added. The same code on
        /// the same bank passes the first check, since only other banks' rows count.
        /// </summary>
        public async Task<BankPaymentMethod> AddAsync(BankPaymentMethod entity)
        {
            var existing = await _context.BankPaymentMethods
                .FirstOrDefaultAsync(x => x.PaymentMethodCode == entity.PaymentMethodCode && x.BankId != entity.BankId);

            if (existing != null)
            {
                throw new InvalidOperationException(
                    $"Payment method '{entity.PaymentMethodCode}' is already assigned to another bank {existing.BankId}.");
            }

            // The allowed list is read on each add, so a method disabled in the payment options
            // can no longer be assigned.
            var paymentOptions = await _paymentOptionsRepo.GetPaymentOptionsAsync();
            if (!paymentOptions.AllowedMethodsList.Contains(entity.PaymentMethodCode))
            {
                throw new InvalidOperationException($"Payment method '{entity.PaymentMethodCode}' is not enabled.");
            }

            await _context.BankPaymentMethods.AddAsync(entity);
            await _context.SaveChangesAsync();

            return entity;
        }


        /// <summary>
        /// Looks the row up by primary key and returns false when none exists, true after it is
        /// removed.
        /// </summary>
        public async Task<bool> DeleteAsync(int id)
        {
            var entity = await _context.BankPaymentMethods.FindAsync(id);
            if (entity == null)
                return false;

            _context.BankPaymentMethods.Remove(entity);
            await _context.SaveChangesAsync();
            return true;
        }
    }
}
