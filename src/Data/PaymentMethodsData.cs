/*
 * Supplies a shared, static list of four payment methods, each pairing a display name with a
 * lowercase code.
 */
using api.Models;

namespace api.Data
{
    public static class PaymentMethodsData
    {
        /// <summary>
        /// Readonly fixes only the field's reference; the list itself can still be changed, and
        /// every user sees the change.
        /// </summary>
        public static readonly List<PaymentMethod> Methods =
        [
            new PaymentMethod { Name = "Card", Code = "card" },
            new PaymentMethod { Name = "Bank Installments", Code = "bank_installments" },
            new PaymentMethod { Name = "Wallet", Code = "wallet" },
            new PaymentMethod { Name = "Fawry", Code = "fawry" }
        ];
    }
}
