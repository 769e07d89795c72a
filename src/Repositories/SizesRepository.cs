/*
 * Returns one page of size rows together with the total row count.
 */
using api.Dtos;
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories;

public class SizesRepository : ISizesRepository
{
    private readonly AppDbContext _context;

    public SizesRepository(AppDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<Size>> GetAllSizesAsync(PagedRequestDto pagedRequestDto)
    {
        IQueryable<Size> sizesQuery = _context.Sizes.AsQueryable();
        // The total counts all rows before paging.
        var count = await sizesQuery.CountAsync();
        // Ordering by SizeId keeps pages stable; for example, PageSize 20 and PageNumber 3 skip 40
        // rows and take rows 41 to 60.
        var sizes = await sizesQuery
            .OrderBy(s => s.SizeId)
            .Skip(pagedRequestDto.PageSize * (pagedRequestDto.PageNumber - 1))
            .Take(pagedRequestDto.PageSize)
            .ToListAsync();

        return new PaginatedList<Size>(pagedRequestDto.PageNumber, pagedRequestDto.PageSize, count, sizes);
    }
}
