/*
 * Service layer for groups that delegates data access to two repositories and adds image URLs. The
 * two list methods load groups and attach to each one the URL of the first file matching
 * groups/{GroupId}.* in image storage. The property and update methods pass straight through to
 * the repositories and return whatever they return.
 */
using api.Dtos.Group;
using api.Dtos.GroupProperty;
using api.Interfaces;
using api.Mappers;
using api.Models;
using api.Repositories;

namespace api.Services;

public class GroupsService : IGroupsService
{
    private readonly IGroupsRepository _groupsRepository;
    private readonly IGroupsDetailsRepository _groupsDetailsRepository;
    private readonly IImagesService _imagesService;
    public GroupsService(IGroupsRepository groupsRepository, IGroupsDetailsRepository groupsDetailsRepository, IImagesService imagesService)
    {
        _groupsRepository = groupsRepository;
        _groupsDetailsRepository = groupsDetailsRepository;
        _imagesService = imagesService;
    }

    public async Task<List<GroupDto>> GetAllGroupsAsync()
    {
        // The false flag is the only repository difference from GetAllGroupsDetailsAsync, which
        // passes true and maps with ToDetailsDto.
        var groups = await _groupsRepository.GetAllGroupsAsync(false);
        // Each group costs one directory lookup, and a group with no matching file gets a null
        // imageUrl. For example, group 7 stored as groups/7.png yields the request's base URL
        // followed by /images/groups/7.png.
        return groups.Select(g => g.ToDto(imageUrl: _imagesService.GetFileUrl(Path.Combine("groups", $"{g.GroupId}.*")))).ToList();
    }
    public async Task<List<GroupDetailsDto>> GetAllGroupsDetailsAsync()
    {
        var groups = await _groupsRepository.GetAllGroupsAsync(true);
        return groups.Select(g => g.ToDetailsDto(imageUrl: _imagesService.GetFileUrl(Path.Combine("groups", $"{g.GroupId}.*")))).ToList();
    }

    /// <summary>
    /// groupId may be null. Both it and includeGeneral reach the repository unchanged, and the
    /// repository decides the filtering.
    /// </summary>
    public async Task<List<GroupPropertyDto>> GetGroupPropertiesAsync(int? groupId, bool includeGeneral)
    {
        var properties = await _groupsRepository.GetGroupPropertiesAsync(groupId, includeGeneral);
        var result = new List<GroupPropertyDto>();

        result.AddRange(properties.Select(p => p.ToDto()));

        return result;
    }

    public async Task<GroupProperty> AddGroupPropertyAsync(GroupProperty groupProperty)
    {
        return await _groupsRepository.AddGroupPropertyAsync(groupProperty);
    }
    public async Task<GroupProperty> DeleteGroupPropertyAsync(int groupPropertyId)
    {
        return await _groupsRepository.DeleteGroupPropertyAsync(groupPropertyId);
    }


    /// <summary>
    /// Updates go through the details repository, not the groups repository, and return the
    /// GroupDetails it yields.
    /// </summary>
    public async Task<GroupDetails> UpdateGroupIsStoppedAsync(int groupId, bool isStopped)
    {
        return await _groupsDetailsRepository.UpdateGroupIsStopped(groupId, isStopped);
    }

    public async Task<GroupDetails> UpdateGroupNewNameAsync(int groupId, string newGroupName)
    {
        return await _groupsDetailsRepository.UpdateGroupNewName(groupId, newGroupName);
    }

}
