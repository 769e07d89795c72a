/*
 * Reads option rows from the database context, either the full list asynchronously or a single row
 * matched by its code.
 */
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories;

public class OptionsRepository : IOptionsRepository
{
    private readonly AppDbContext _context;

    public OptionsRepository(AppDbContext context)
    {
        _context = context;
    }

    public async Task<List<Option>> GetAllOptionsAsync()
    {
        // No AsNoTracking is applied here, so the returned rows stay tracked by the context.
        return await _context.Options.ToListAsync();
    }

    /// <summary>
    /// Synchronous; returns null when no option has the given code.
    /// </summary>
    public Option GetOptionValueByCode(string optionCode)
    {
        return _context.Options.FirstOrDefault(o => o.OptionCode == optionCode);
    }
}
