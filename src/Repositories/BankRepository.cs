/*
 * Lists every bank row from the database with no filtering or ordering.
 */
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories;

public class BankRepository : IBankRepository
{
    private AppDbContext _context;
    public BankRepository(AppDbContext context)
    {
        _context = context;
    }

    public async Task<List<Bank>> GetAllAsync()
    {
        return await _context.Banks.ToListAsync();
    }


}
