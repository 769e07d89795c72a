/*
 * Returns every Tawla row from the database, with no filtering or ordering.
 */
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories
{
    public class TawlaRepository : ITawlaRepository
    {
        private AppDbContext _context;
        public TawlaRepository(AppDbContext context)
        {
            _context = context;
        }
        public async Task<List<Tawla>> GetAllAsync()
        {
            return await _context.Tawlas
                                      .ToListAsync();
        }


    }
}
