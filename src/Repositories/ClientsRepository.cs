/*
 * Reads client records from the ClientInfos set with paging and a name search. It changes a
 * client's account-report flag through the Clients set, saves, and reads the result back from
 * ClientInfos.
 */
using api.Dtos;
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories
{
    public class ClientsRepository : IClientsRepository
    {
        private readonly AppDbContext _context;
        public ClientsRepository(AppDbContext context)
        {
            _context = context;
        }

        public async Task<PaginatedList<ClientInfo>> GetAllClientsAsync(int pageNumber, int pageSize, string searchQuery = "")
        {
            var query = _context.ClientInfos
                .AsQueryable();

            if (!string.IsNullOrWhiteSpace(searchQuery))
            {
                // Each space-separated keyword adds its own Like filter, and the filters combine
                // with AND: searching "red box" keeps only names that contain both "red" and
                // "box".
                string[] keywords = searchQuery.Split(' ', StringSplitOptions.RemoveEmptyEntries);

                foreach (var keyword in keywords)
                {
                    string pattern = $"%{keyword}%";
                    query = query.Where(i => EF.Functions.Like(i.Name, pattern));
                }
            }

            // The count is taken before Skip and Take, so it is the total number of matches. Page
            // 3 with size 20 then skips 40 rows and takes 20.
            var count = await query.CountAsync();

            query = query.Skip(pageSize * (pageNumber - 1))
                            .Take(pageSize);

            List<ClientInfo> clientsList = await query.ToListAsync();

            return new PaginatedList<ClientInfo>(pageNumber, pageSize, count, [.. clientsList]);
        }

        public async Task<ClientInfo?> GetClientByIdAsync(int clientId)
        {
            return await _context.ClientInfos.FirstOrDefaultAsync(c => c.ClientId == clientId);
        }

        public async Task<ClientInfo?> UpdateClientAccountReportPower(int clientId, bool hasAccountReport)
        {
            var client = await _context.Clients.FirstOrDefaultAsync(ci => ci.ClientId == clientId);

            if (client == null)
                return null;

            client.HasAccountReport = hasAccountReport;
            _context.Clients.Update(client);

            await _context.SaveChangesAsync();

            // The flag is written on the Clients row, but the result is read again from
            // ClientInfos after saving so that it shows the new value. Null means there is no such
            // client.
            return await _context.ClientInfos.FirstOrDefaultAsync(ci => ci.ClientId == clientId);
        }
    }
}
