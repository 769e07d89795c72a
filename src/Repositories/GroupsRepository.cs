/*
 * Lists groups with their details, optionally leaving out stopped ones. It also reads, adds and
 * deletes group properties, saving each change at once. Property reads include each Property and
 * its Options.
 */
using api.Models;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories
{
    public class GroupsRepository : IGroupsRepository
    {
        private readonly AppDbContext _context;

        public GroupsRepository(AppDbContext context)
        {
            _context = context;
        }

        public async Task<List<Group>> GetAllGroupsAsync(bool includeStopped = false)
        {
            var groupsQuery = _context.Groups
                .Include(g => g.GroupDetails)
                .AsQueryable();

            // A group with no details row counts as running, so it is kept along with groups whose
            // IsStopped is false.
            if (!includeStopped)
            {
                groupsQuery = groupsQuery
                    .Where(g => g.GroupDetails == null || !g.GroupDetails.IsStopped);
            }

            return await groupsQuery.ToListAsync();
        }

        public async Task<List<GroupProperty>> GetGroupPropertiesAsync(int? groupId, bool includeGeneral)
        {

            // The cast is needed so that the variable can take the plain IQueryable that Where
            // returns. Sorting on HasValue puts false first, so general properties with a null
            // GroupId come before group ones, each run ordered by id.
            var groupPropertiesQuery = (IQueryable<GroupProperty>)_context.GroupProperties
                .Include(gp => gp.Property)
                .Include(gp => gp.Options)
                .OrderBy(gp => gp.GroupId.HasValue)
                .ThenBy(gp => gp.GroupPropertyId);

            // With includeGeneral true and groupId 5, rows with a null GroupId or GroupId 5 are
            // kept. With includeGeneral false, only rows for that group are kept.
            groupPropertiesQuery = groupPropertiesQuery.Where(gp => (includeGeneral && gp.GroupId == null) || (gp.GroupId == groupId));

            return await groupPropertiesQuery.ToListAsync();
        }

        public async Task<GroupProperty> AddGroupPropertyAsync(GroupProperty groupProperty)
        {
            await _context.GroupProperties.AddAsync(groupProperty);
            await _context.SaveChangesAsync();

            return groupProperty;
        }

        public async Task<GroupProperty?> DeleteGroupPropertyAsync(int groupPropertyId)
        {
            // FindAsync looks the row up by its key. An unknown id removes nothing and returns
            // null.
            var groupProperty = await _context.GroupProperties.FindAsync(groupPropertyId);

            if (groupProperty != null)
            {
                _context.GroupProperties.Remove(groupProperty);
                await _context.SaveChangesAsync();
                return groupProperty;
            }

            return null;
        }
    }
}
