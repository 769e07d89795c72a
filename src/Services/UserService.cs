/*
 * Caches, for five minutes in the shared memory cache, the first user row with its powers and a
 * true or false flag for each power code. Values read from the cache may be up to five minutes
 * old.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace api.Services
{
    public class UserService : IUserService
    {
        private readonly AppDbContext _context;
        private readonly IMemoryCache _cache;
        public UserService(AppDbContext context, IMemoryCache cache)
        {
            _context = context;
            _cache = cache;
        }
        public async Task<User> GetWebUser()
        {
            return await _cache.GetOrCreateAsync("web-user", async entry =>
            {
                entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(5);

                // No ordering is applied, and FirstAsync throws if the Users table is empty, so
                // nothing is cached in that case.
                return await _context.Users.Include(u => u.UserPowers)
                .ThenInclude(up => up.Power)
                .AsNoTracking()
                .FirstAsync();
            });
        }


        public async Task<bool?> GetUserPower(string powerCode)
        {
            var cacheKey = $"user-power:{powerCode}";
            // Each power code is cached under its own key, and a code that is not found caches
            // false.
            return await _cache.GetOrCreateAsync(cacheKey, async entry =>
            {
                entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(5);

                var powerState = await _context.UsersPowers.Where(up => up.Power.PowerCode == powerCode)
                .Select(up => up.PowerState)
                .FirstOrDefaultAsync();

                // Only a PowerState of exactly "1" counts as granted.
                return powerState == "1";
            });
        }

    }
}
