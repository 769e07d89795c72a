/*
 * Reads and edits group properties through the groups service. Reading is open and can filter by
 * group and by whether general properties are included. Adding and deleting need the AdminOnly
 * policy.
 */
using api.Dtos.GroupProperty;
using api.Interfaces;
using api.Mappers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers
{
    [ApiController]
    [Route("api/groups-properties")]
    public class GroupsPropertiesController : ControllerBase
    {
        private readonly IGroupsService _groupsService;

        public GroupsPropertiesController(IGroupsService groupsService)
        {
            _groupsService = groupsService;
        }

        [HttpGet]
        public async Task<IActionResult> GetGroupPropertiesAsync(
            int? groupId = null,
            bool? includeGeneral = null
        )
        {
            // An omitted includeGeneral becomes true, so general properties are included unless
            // the caller sends false. A null groupId is passed on unchanged.
            var groupProperties = await _groupsService.GetGroupPropertiesAsync(
                groupId,
                includeGeneral.GetValueOrDefault(true)
            );
            return Ok(groupProperties);
        }

        [HttpPost]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> AddGroupPropertyAsync(
            [FromBody] CreateGroupPropertyDto createGroupPropertyDto
        )
        {
            // The static mapper turns the request DTO into the model before the service stores it,
            // and the service's returned property is sent back as 200.
            var newProp = GroupPropertyMapper.ToGroupProperty(createGroupPropertyDto);
            var addedGroupProperty = await _groupsService.AddGroupPropertyAsync(newProp);
            return Ok(addedGroupProperty);
        }

        [HttpDelete("{groupPropertyId}")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> DeleteGroupPropertyAsync(int groupPropertyId)
        {
            var deletedGroupProperty = await _groupsService.DeleteGroupPropertyAsync(
                groupPropertyId
            );
            // A null result from the service means no property had that id, and it is answered
            // with 404.
            if (deletedGroupProperty == null)
            {
                return NotFound($"Group property with ID {groupPropertyId} not found.");
            }
            return Ok(deletedGroupProperty);
        }
    }
}
