/*
 * Declares async group listing that can include stopped groups, and group-property listing by
 * optional group id with an includeGeneral switch. It also declares group-property add and delete
 * by id.
 */
using api.Models;

namespace api.Repositories
{
    public interface IGroupsRepository
    {
        Task<List<Group>> GetAllGroupsAsync(bool includeStopped = false);
        Task<List<GroupProperty>> GetGroupPropertiesAsync(int? groupId, bool includeGeneral);
        Task<GroupProperty> AddGroupPropertyAsync(GroupProperty groupProperty);
        Task<GroupProperty> DeleteGroupPropertyAsync(int groupPropertyId);

    }
}
