/*
 * Contract to set a group's stopped flag or rename it, returning nullable group details.
 */
using api.Models;

namespace api.Interfaces;

public interface IGroupsDetailsRepository
{
    Task<GroupDetails?> UpdateGroupIsStopped(int groupId, bool isStopped);
    Task<GroupDetails?> UpdateGroupNewName(int groupId, string newGroupName);
}
