namespace api.Dtos.AccountReport
{
    /// <summary>
    /// Paging and the optional date range of an account statement; ClientId comes from the token.
    /// </summary>
    public class AccountReportQuery : PagedRequestDto
    {
        public int ClientId { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }
}
