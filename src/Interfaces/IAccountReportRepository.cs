/*
 * Contract for building an account total report from a report query.
 */
using api.Dtos.AccountReport;

namespace api.Interfaces;

public interface IAccountReportRepository
{
    Task<AccountTotalReport> GetAccountReportAsync(AccountReportQuery query);
}
