/*
 * Returns every Hall row as a list, with no filter, ordering or paging.
 */
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories
{
    public class HallRepository : IHallRepository
    {
        private AppDbContext _context;
        public HallRepository(AppDbContext context)
        {
            _context = context;
        }

        public async Task<List<Hall>> GetAllAsync()
        {
            return await _context.Halls.ToListAsync();
        }
    }
}
