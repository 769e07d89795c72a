/*
 * Contract that returns colors one page at a time from a paging request.
 */
using api.Dtos;
using api.Models;

namespace api.Interfaces;

public interface IColorsRepository
{
    Task<PaginatedList<Color>> GetAllColorsAsync(PagedRequestDto pagedRequestDto);
}
