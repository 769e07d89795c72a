/*
 * Declares one async call returning Size records as a PaginatedList shaped by a PagedRequestDto.
 */
using api.Dtos;
using api.Models;

namespace api.Interfaces
{
    public interface ISizesRepository
    {
        Task<PaginatedList<Size>> GetAllSizesAsync(PagedRequestDto pagedRequestDto);
    }
}
