/*
 * Data shapes for an account statement: rows of nullable fields for each operation, a pair of
 * sums, and a paged wrapper holding the rows with counts and nullable totals.
 */
namespace api.Dtos.AccountReport
{
    public class AccountReportDto
    {
        public DateTime? OperDate { get; set; }
        public decimal? Debit { get; set; }
        public decimal? Credit { get; set; }
        public decimal? CurrentBalance { get; set; }
        public string? OperTypeName { get; set; }
        public string? PayMethodName { get; set; }
        public int? OperCode { get; set; }
        public string? MstNo { get; set; }
        public string? CurrencyName { get; set; }
        public string? Notes { get; set; }
    }

    /// <summary>
    /// Unlike the wrapper's totals, these sums are non-nullable, so an unset value reads as zero.
    /// </summary>
    public class SumResult
    {
        public decimal SumDebit { get; set; }
        public decimal SumCredit { get; set; }
    }

    public class AccountTotalReport
    {
        public string ClientName { get; set; } = string.Empty;
        public int CurrentPage { get; set; }
        public int PerPage { get; set; }
        public int TotalPages { get; set; }
        public int TotalRecords { get; set; }
        public decimal? SumDebit { get; set; }
        public decimal? SumCredit { get; set; }
        public decimal? BalanceBefore { get; set; }
        public decimal? BalanceAfter { get; set; }
        /// <summary>
        /// Starts as an empty list, and ClientName as an empty string, so neither is null unless
        /// assigned null.
        /// </summary>
        public List<AccountReportDto> AccountReports { get; set; } = new List<AccountReportDto>();
    }

    public class UpdateAccountReportPowerDto
    {
        public bool HasAccountReport { get; set; }
    }
}
