/*
 * Returns one page of the Colors set along with the total number of colours, taken from the page
 * number and size in the request.
 */
using api.Dtos;
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories
{
    public class ColorsRepository : IColorsRepository
    {
        private readonly AppDbContext _context;

        public ColorsRepository(AppDbContext context)
        {
            _context = context;
        }

        public async Task<PaginatedList<Color>> GetAllColorsAsync(PagedRequestDto pagedRequestDto)
        {
            var colorsQuery = _context.Colors
                .AsQueryable();

            // Counted before paging, so this is every colour. Page 2 with size 10 skips 10 rows
            // and takes 10.
            var count = await colorsQuery.CountAsync();

            // Ordered by id, so each colour falls on one page only.
            var colorsList = await colorsQuery.OrderBy(c => c.ColorId).Skip(pagedRequestDto.PageSize * (pagedRequestDto.PageNumber - 1))
                                .Take(pagedRequestDto.PageSize).ToListAsync();

            return new PaginatedList<Color>(pagedRequestDto.PageNumber, pagedRequestDto.PageSize, count, [.. colorsList]);
        }
    }
}
