/*
 * Extends PaginatedList<OperDto> through a primary constructor. The page number, page size, count
 * and items go to the base class, and three order counts are added on top.
 */
namespace api.Dtos.Oper
{
    public class PaginatedOpersDto(int pageNumber, int pageSize, int count, List<OperDto> items, int pendingOpers, int deliveredOpers, int releasedOpers) : PaginatedList<OperDto>(pageNumber, pageSize, count, items)
    {
        /// <summary>
        /// Set once from the constructor arguments, but still writable afterwards.
        /// </summary>
        public int PendingOpers { get; set; } = pendingOpers;
        public int DeliveredOpers { get; set; } = deliveredOpers;
        public int ReleasedOpers { get; set; } = releasedOpers;
    }
}
