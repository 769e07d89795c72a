/*
 * Service contract for product groups: listing groups and their details, reading, adding and
 * deleting group properties, and updating a group's stopped flag or name. Property reads take an
 * optional group id plus an include-general flag.
 */
using api.Dtos.Group;
using api.Dtos.GroupProperty;
using api.Models;

namespace api.Interfaces;

public interface IGroupsService
{
    Task<List<GroupDto>> GetAllGroupsAsync();
    Task<List<GroupDetailsDto>> GetAllGroupsDetailsAsync();
    Task<List<GroupPropertyDto>> GetGroupPropertiesAsync(int? groupId, bool includeGeneral);
    Task<GroupProperty> AddGroupPropertyAsync(GroupProperty groupProperty);
    Task<GroupProperty> DeleteGroupPropertyAsync(int groupPropertyId);
    Task<GroupDetails?> UpdateGroupIsStoppedAsync(int groupId, bool isStopped);
    Task<GroupDetails?> UpdateGroupNewNameAsync(int groupId, string newGroupName);
}
