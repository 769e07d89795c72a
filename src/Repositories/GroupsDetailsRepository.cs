/*
 * Keeps per-group overrides, a stopped flag and a new name, in GroupsDetails rows looked up by
 * GroupId. Each method inserts a row when none exists and otherwise changes its one field on the
 * row found, saving at once and returning that row.
 */
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories
{
    public class GroupsDetailsRepository : IGroupsDetailsRepository
    {
        private readonly AppDbContext _context;

        public GroupsDetailsRepository(AppDbContext context)
        {
            _context = context;
        }

        public async Task<GroupDetails?> UpdateGroupIsStopped(int groupId, bool isStopped)
        {
            var existing = await _context.GroupsDetails.FirstOrDefaultAsync(g => g.GroupId == groupId);

            if (existing == null)
            {
                // With no row yet, the new one holds only the stopped flag. NewGroupName keeps its
                // default until UpdateGroupNewName sets it.
                var newEntry = new GroupDetails
                {
                    GroupId = groupId,
                    IsStopped = isStopped
                };

                await _context.GroupsDetails.AddAsync(newEntry);
                await _context.SaveChangesAsync();
                return newEntry;
            }

            // Only IsStopped changes, so a name already stored on this row stays.
            existing.IsStopped = isStopped;
            _context.GroupsDetails.Update(existing);
            await _context.SaveChangesAsync();

            return existing;
        }

        public async Task<GroupDetails?> UpdateGroupNewName(int groupId, string newGroupName)
        {
            var existing = await _context.GroupsDetails.FirstOrDefaultAsync(g => g.GroupId == groupId);

            if (existing == null)
            {
                // The new row holds only the name. IsStopped keeps its default until
                // UpdateGroupIsStopped sets it.
                var newEntry = new GroupDetails
                {
                    GroupId = groupId,
                    NewGroupName = newGroupName
                };

                await _context.GroupsDetails.AddAsync(newEntry);
                await _context.SaveChangesAsync();
                return newEntry;
            }

            existing.NewGroupName = newGroupName;
            _context.GroupsDetails.Update(existing);
            await _context.SaveChangesAsync();

            return existing;
        }
    }
}
