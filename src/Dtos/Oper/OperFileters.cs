/*
 * Paging and filter input for operation lists. By default it asks for page 1 of 10 rows with no
 * search, in ascending order.
 */
namespace api.Dtos.Oper
{
    public class OperFileters
    {
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 10;
        public string SearchQuery { get; set; } = "";
        public byte? OrderState { get; set; }
        public int? ClientId { get; set; }
        public bool IsDescending { get; set; } = false;
    }
}
