/*
 * Maps bank payment-method links to and from DTOs, resolving each method's display name from the
 * static PaymentMethodsData.Methods list by its code.
 */
using api.Data;
using api.Dtos.BankPaymentMethod;
using api.Models;

namespace api.Mappers
{
    public static class BankPaymentMethodMapper
    {
        public static BankPaymentMethodReadDto ToReadDto(this BankPaymentMethod entity)
        {
            // Takes the first entry whose Code matches; an unknown code or a null Name yields an
            // empty string, so PaymentMethodName is never null.
            var methodName = PaymentMethodsData.Methods.FirstOrDefault(m => m.Code == entity.PaymentMethodCode)?.Name ?? string.Empty;

            return new BankPaymentMethodReadDto
            {
                Id = entity.Id,
                BankId = entity.BankId,
                PaymentMethodCode = entity.PaymentMethodCode,
                PaymentMethodName = methodName
            };
        }

        /// <summary>
        /// Id is left at its default; only the bank and the method code are copied.
        /// </summary>
        public static BankPaymentMethod ToEntity(this BankPaymentMethodCreateDto dto)
        {
            return new BankPaymentMethod
            {
                BankId = dto.BankId,
                PaymentMethodCode = dto.PaymentMethodCode
            };
        }
    }
}
