/*
 * Builds a paged account statement for one client by querying a database view through the second
 * context, after the main context confirms that the client exists and has reports enabled. One
 * WHERE clause and one positional argument array, holding the account id and the optional date
 * bounds, are shared by five queries: page rows, total count, earliest row, latest row and the
 * debit and credit sums. The opening balance comes from the earliest matching row and the closing
 * balance from the latest one.
 */
using api.Data;
using api.Dtos.AccountReport;
using api.Helpers;
using api.Interfaces;
using api.Mappers;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories
{
    public class AccountReportRepository : IAccountReportRepository
    {
        private readonly AppDbContext _context;
        private readonly OuterDbContext _outerContext;

        public AccountReportRepository(AppDbContext context, OuterDbContext outerContext)
        {
            _context = context;
            _outerContext = outerContext;
        }
#pragma warning disable
        public async Task<AccountTotalReport> GetAccountReportAsync(AccountReportQuery query)
        {
            var client = await _context.ClientInfos.FirstOrDefaultAsync(c => c.ClientId == query.ClientId);
            // Null means there is no report at all. A client with no AccId instead gets a report
            // with only the name and paging fields set.
            if (client == null || !client.HasAccountReport) return null;

            var accountTotalReport = new AccountTotalReport
            {
                ClientName = client.Name,
                CurrentPage = query.PageNumber,
                PerPage = query.PageSize
            };
            if (client.AccId == null)
            {
                return accountTotalReport;
            }

            var viewName = "vvv_oper_det_with_oper_head_for_acc";

            // The bounds match the 1-based ROW_NUMBER. For example, page 3 with size 20 asks for
            // rows 41 to 60, and page 0 gives -19 to 0, which matches nothing.
            var startRow = (query.PageNumber - 1) * query.PageSize + 1;
            var endRow = query.PageNumber * query.PageSize;

            // Build the filter to be inserted inside the view
            var parameters = new List<object> { client.AccId.Value };
            // Each filter's placeholder index is parameters.Count - 1 taken right after its value
            // is added. With both dates the placeholders are acc_id {0}, from {1} and to {2}.
            var filters = new List<string>
            {
                "acc_id = {0}"
            };

            if (query.FromDate.HasValue)
            {
                var fromValue = query.FromDate.Value.ToIntFromDate();
                parameters.Add(fromValue);
                filters.Add($"int_oper_det_date >= {{{parameters.Count - 1}}}");
            }

            if (query.ToDate.HasValue)
            {
                var toValue = query.ToDate.Value.ToIntFromDate();
                parameters.Add(toValue);
                filters.Add($"int_oper_det_date <= {{{parameters.Count - 1}}}");
            }

            var whereClause = filters.Count > 0 ? "WHERE " + string.Join(" AND ", filters) : "";
            var filterArgs = parameters.ToArray();

            // The page bounds take the two indices after the filter values ({3} and {4} when both
            // dates are set). This only works because pageArgs appends startRow and then endRow in
            // that order.
            var sql = $@"
                WITH CTE AS (
                    SELECT *,
                        ROW_NUMBER() OVER (ORDER BY int_oper_det_date, oper_time) AS RowNum
                    FROM {viewName}
                    {whereClause}
                )
                SELECT * FROM CTE
                WHERE RowNum BETWEEN {{{parameters.Count}}} AND {{{parameters.Count + 1}}};
            ";
            var pageArgs = parameters.Concat(new object[] { startRow, endRow }).ToArray();


            // FromSqlRaw turns the {n} placeholders into database parameters, so only the view
            // name and the filter text are spliced into the SQL itself.
            var pagedReports = await _outerContext.AccountReports.FromSqlRaw(sql, pageArgs)
                .AsNoTracking()
                .ToListAsync();


            var totalSql = $@"SELECT * FROM {viewName} {whereClause}";
            // The count is taken over all filtered rows, not only the page, and drives
            // TotalRecords and TotalPages below.
            var totalCount = await _outerContext.AccountReports.FromSqlRaw(totalSql, filterArgs).CountAsync();

            if (totalCount > 0)
            {
                var firstSql = $@"
                    SELECT TOP 1 *
                    FROM {viewName}
                    {whereClause}
                    ORDER BY int_oper_det_date ASC, oper_time ASC
                ";

                var firstRow = await _outerContext.AccountReports.FromSqlRaw(firstSql, filterArgs)
                    .AsNoTracking()
                    .FirstOrDefaultAsync();
                var lastSql = $@"
                SELECT TOP 1 *
                    FROM {viewName}
                    {whereClause}
                    ORDER BY int_oper_det_date DESC, oper_time DESC
                ";

                var lastRow = await _outerContext.AccountReports.FromSqlRaw(lastSql, filterArgs)
                .AsNoTracking()
                .FirstOrDefaultAsync();

                if (firstRow != null)
                {

                    // The balance before the period is the earliest row's running balance minus
                    // that row's own movement, and section type 194 rows count as no movement. For
                    // example, BalanceAfter 500 with debit 200 and credit 50 gives 500 - 150 =
                    // 350.
                    accountTotalReport.BalanceBefore = (firstRow.BalanceAfter ?? 0) - (
                            firstRow.SectionTypeNo != 194
                            ? (firstRow.Debit ?? 0) - (firstRow.Credit ?? 0)
                            : 0);
                }

                if (lastRow != null)
                {
                    accountTotalReport.BalanceAfter = lastRow.BalanceAfter ?? 0;

                }



                // The sums leave out section type 194 in the same way as the opening balance, so
                // these totals and the balances agree.
                var sumSql = $@"
                    SELECT 
                        SUM(CASE WHEN section_type_no != 194 THEN ISNULL(Debit, 0) ELSE 0 END) AS SumDebit,
                        SUM(CASE WHEN section_type_no != 194 THEN ISNULL(Credit, 0) ELSE 0 END) AS SumCredit
                    FROM {viewName}
                    {whereClause}
                ";
                var sumResult = await _outerContext.SumResults.FromSqlRaw(sumSql, filterArgs)
                .AsNoTracking()
                .FirstOrDefaultAsync();
                accountTotalReport.SumDebit = sumResult?.SumDebit;
                accountTotalReport.SumCredit = sumResult?.SumCredit;

                // Rows are mapped only when something matched, so with zero matches AccountReports
                // keeps the model's initial value.
                accountTotalReport.AccountReports = pagedReports.Select(ar => AccountReportMapper.ToDto(ar)).ToList();

            }
            accountTotalReport.TotalRecords = totalCount;
            // The page count is rounded up: 45 records with 20 per page gives 3 pages.
            accountTotalReport.TotalPages = (int)Math.Ceiling((double)totalCount / query.PageSize);

            return accountTotalReport;
        }
#pragma warning restore

    }
}
