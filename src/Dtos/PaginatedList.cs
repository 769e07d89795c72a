/*
 * Wraps one page of results with the counts a client needs to move between pages.
 */
namespace api.Dtos
{
    public class PaginatedList<T>
    {
        public int CurrentPage { get; set; }
        public int PerPage { get; set; }
        public int TotalPages
        {
            // Rounds up so a partial last page counts, e.g. 25 items at 10 per page gives 3 pages;
            // 0 items gives 0.
            get => (int)Math.Ceiling((double)TotalItems / PerPage);
        }
        public int TotalItems { get; set; }
        public List<T> Items { get; set; } = new List<T>();

        public PaginatedList(
            int pageNumber, 
            int pageSize,
            int count,
            List<T> items)
        {
            Items = items;
            TotalItems = count;
            CurrentPage = pageNumber;
            PerPage = pageSize;
        }
    }
}
