/*
 * Lists stores with their details and switches a store's stopped flag, creating the details record
 * the first time it is needed.
 */
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories
{
    public class StorsRepository : IStorsRepository
    {
        private AppDbContext dbContext;

        public StorsRepository(AppDbContext dbContext)
        {
            this.dbContext = dbContext;

        }

        public async Task<List<Stor>> GetAllStores()
        {
           

            // StorDetails is eager-loaded so callers see each store's details without extra
            // queries.
            return await dbContext.Stors.Include(s => s.StorDetails).ToListAsync();
        }

        public async Task<Stor?> UpdateStorDetails(int storId, bool isStopped)
        {

            // The Include matters: without it an existing StorDetails would look null and a second
            // one would be created.
            var stor = await dbContext.Stors.Include(s => s.StorDetails).FirstOrDefaultAsync(s => s.StorId == storId);
            if (stor == null)
            {
                // Null tells the caller the store id does not exist. Nothing is saved.
                return null;
            }

            if (stor.StorDetails == null)
            {
                // A store with no details gets a new record, saved together with the store.
                stor.StorDetails = new StorDetails
                {
                    IsStopped = isStopped
                };
            }
            else
            {
                stor.StorDetails.IsStopped = isStopped;
            }

            await dbContext.SaveChangesAsync();

            return stor;
        }
    }
}
