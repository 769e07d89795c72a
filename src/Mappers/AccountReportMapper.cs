/*
 * Flattens one account-report row into its API DTO, copying most fields one to one and merging the
 * separate date and time columns into a single OperDate value.
 */
using api.Dtos.AccountReport;
using api.Helpers;
using api.Models;

namespace api.Mappers
{
    public static class AccountReportMapper
    {
        public static AccountReportDto ToDto(this AccountReport accountReport)
        {
            // OperDate and OperTime are each converted by DateTimeHelper and then combined.
            // BalanceAfter is exposed as CurrentBalance, and PayMethodName is taken from
            // PayMethodName2 rather than from a field with the same name.
            return new AccountReportDto
            {
                OperDate = DateTimeHelper.CombineDateAndTime(DateTimeHelper.ToDate(accountReport.OperDate), DateTimeHelper.ToTime(accountReport.OperTime)),
                Debit = accountReport.Debit,
                Credit = accountReport.Credit,
                CurrentBalance = accountReport.BalanceAfter,
                OperTypeName = accountReport.OperTypeName,
                PayMethodName = accountReport.PayMethodName2,
                OperCode = accountReport.OperCode,
                MstNo = accountReport.MstNo,
                CurrencyName = accountReport.CurrencyName,
                Notes = accountReport.Notes
            };
        }
    }
}
