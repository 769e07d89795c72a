using api.Interfaces;
using api.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace api.Repositories
{
    public class KindsRepository : IKindsRepository
    {
        private readonly AppDbContext _context;
        public KindsRepository(AppDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns kinds with their details loaded; with no groupId every kind used by any item
        /// qualifies, and kinds with no items are never returned.
        /// </summary>
        public async Task<List<Kind>> GetAllKindsAsync(int? groupId = null, bool includeStopped = false)
        {
            var query = _context.Kinds.Include(k => k.KindDetails).AsQueryable();

            // Only show kinds that have at least one item in the given group, or in any group when none is given
            query = query.Where(k =>
                _context.Items.Any(i => i.KindId == k.KindId && (i.GroupId == groupId || groupId == null)));

            // A kind without a details row has never been discontinued, so it stays visible even
            // when stopped kinds are hidden.
            if (!includeStopped)
            {
                query = query.Where(k => k.KindDetails == null || !k.KindDetails.IsStopped);
            }

            return await query.ToListAsync();

        }
    }
}
