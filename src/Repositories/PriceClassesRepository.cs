/*
 * Reads every price class row in one untracked query, with no filtering, ordering or paging, so
 * edits to the result are not saved by this context.
 */
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories;

public class PriceClassesRepository : IPriceClassesRepository
{
    private readonly AppDbContext _context;

    public PriceClassesRepository(AppDbContext context)
    {
        _context = context;
    }

    public async Task<List<PriceClass>> GetAllAsync()
    {
        return await _context.PriceClasses.AsNoTracking().ToListAsync();
    }
}
