/*
 * Converts an operation header entity into its transfer object for API output. Each header field
 * is copied one-to-one onto the DTO. The detail lines are not mapped here: the caller converts
 * them to FatDetDto first and passes the finished list in, and that list becomes the DTO's
 * FatDets.
 */
using api.Dtos.FatDet;
using api.Dtos.Oper;
using api.Models;

namespace api.Mappers
{
    /// <summary>
    /// Holds only the header-to-DTO mapping and keeps no fields, so calls share no state and can
    /// run in any order.
    /// </summary>
    public static class OperMappers
    {
        /// <summary>
        /// This is an extension on OperHead, so a null oper throws NullReferenceException on the
        /// first property read. The fatDetsDtos reference is assigned to FatDets here rather than
        /// rebuilt.
        /// </summary>
        public static OperDto ToDto(this OperHead oper, List<FatDetDto> fatDetsDtos)
        {
            // Every monetary figure is carried over exactly as stored, including value, discounts,
            // additions, tax, expenses, net totals and profit. Nothing is recomputed or checked
            // against anything else, so OperNetValueWithTax stays whatever the entity holds even
            // if it no longer matches OperNetValue plus TaxValue.
            return new OperDto
            {
                OperId = oper.OperId,
                SectionTypeNo = oper.SectionTypeNo,
                OperCode = oper.OperCode,
                OperTime = oper.OperTime,
                BasicAccId = oper.BasicAccId,
                ClientAccId = oper.ClientAccId,
                EmployId = oper.EmployId,
                CreatedUserId = oper.CreatedUserId,
                IntCreatedDate = oper.IntCreatedDate,
                IntOperDate = oper.IntOperDate,
                IntOperDueDate = oper.IntOperDueDate,
                OperValue = oper.OperValue,
                OperDiscPer = oper.OperDiscPer,
                OperDiscValue = oper.OperDiscValue,
                OperAddPer = oper.OperAddPer,
                OperAddValue = oper.OperAddValue,
                OperNetValue = oper.OperNetValue,
                CashValue = oper.CashValue,
                ResideValue = oper.ResideValue,
                TaxPer = oper.TaxPer,
                TaxValue = oper.TaxValue,
                OperNetValueWithTax = oper.OperNetValueWithTax,
                OperExpenseValue = oper.OperExpenseValue,
                OperNetValueWithTaxAndExp = oper.OperNetValueWithTaxAndExp,
                OperProfit = oper.OperProfit,
                IsFormForFat = oper.IsFormForFat,
                IsFormHasAffectOnStock = oper.IsFormHasAffectOnStock,
                IsFormForOutputStock = oper.IsFormForOutputStock,
                StorId = oper.StorId,
                CompId = oper.CompId,
                BranchId = oper.BranchId,
                IsSavedInServer = oper.IsSavedInServer,
                RefrenceId = oper.RefrenceId,
                SaveErrorMes = oper.SaveErrorMes,
                SenderOperId = oper.SenderOperId,
                IsReviewFromSender = oper.IsReviewFromSender,
                IsSenderCompleteStatus = oper.IsSenderCompleteStatus,
                IsForPriceWithTax = oper.IsForPriceWithTax,
                Notes = oper.Notes,
                LocationCode = oper.LocationCode,
                LocationName = oper.LocationName,
                ExtendTime = oper.ExtendTime,
                ExtendTime2 = oper.ExtendTime2,
                OperDiscValueWithTax = oper.OperDiscValueWithTax,
                OperAddValueWithTax = oper.OperAddValueWithTax,
                InStorId = oper.InStorId,
                SarafAccId = oper.SarafAccId,
                SarafCashValue = oper.SarafCashValue,
                PayMethodId = oper.PayMethodId,
                AccUuid = oper.AccUuid,
                AccUuName = oper.AccUuName,
                AccUuAddress = oper.AccUuAddress,
                CityId = oper.CityId,
                CountryId = oper.CountryId,
                AddressId = oper.AddressId,
                AddressUuid = oper.AddressUuid,
                TaxFileNo = oper.TaxFileNo,
                TaxRecordNo = oper.TaxRecordNo,
                NationalNo = oper.NationalNo,
                PayByCashOnly = oper.PayByCashOnly,
                Tel1 = oper.Tel1,
                PriceId = oper.PriceId,
                EmployAccId = oper.EmployAccId,
                Email = oper.Email,
                AccBarcode = oper.AccBarcode,
                OrderState = oper.OrderState,
                IsWeb = oper.IsWeb,
                FatDets = fatDetsDtos
            };
        }
    }
}
