/*
 * Group endpoints that delegate to the groups and images services. Listing groups is open to all
 * callers, while the detailed listing, image upload, stop flag and rename need the AdminOnly
 * policy. The two update actions share one pattern: a null from the service becomes a 404 naming
 * the id, otherwise the updated group is returned.
 */
using api.Dtos.Group;
using api.Interfaces;
using api.Mappers;
using api.Models;
using api.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers
{
    [ApiController]
    [Route("api/groups")]
    public class GroupsController : ControllerBase
    {
        private readonly IGroupsService _groupsService;
        private readonly IImagesService _imagesService;

        public GroupsController(IGroupsService groupsService, IImagesService imagesService)
        {
            _groupsService = groupsService;
            _imagesService = imagesService;
        }

        [HttpGet]
        public async Task<IActionResult> GetAllGroupsAsync()
        {
            var groups = await _groupsService.GetAllGroupsAsync();
            return Ok(groups);
        }

        [HttpGet("details")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> GetAllGroupsDetailsAsync()
        {
            var groups = await _groupsService.GetAllGroupsDetailsAsync();
            return Ok(groups);
        }

        [HttpPost("{groupId}/images")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> UploadGroupImage(int groupId, IFormFile file)
        {
            // Both a missing form file and a zero-byte upload are refused before the images
            // service is called.
            if (file == null || file.Length == 0)
            {
                return BadRequest("No file uploaded.");
            }

            // Passes "groups" as the folder and the group id as text for the name argument, so an
            // upload for group 5 is requested under the name "5".
            var imagePath = await _imagesService.UploadFileAsync(
                "groups",
                file,
                groupId.ToString()
            );

            return Ok(imagePath);
        }

        [HttpPost("{groupId}/is-stopped")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> UpdateGroupIsStoppedAsync(
            int groupId,
            [FromQuery] bool isStopped
        )
        {
            // isStopped is bound from the query string even though the verb is POST; when the
            // parameter is absent it binds as false.
            var updatedGroup = await _groupsService.UpdateGroupIsStoppedAsync(
                groupId,
                isStopped
            );
            if (updatedGroup == null)
            {
                return NotFound($"Group with ID {groupId} not found.");
            }
            return Ok(updatedGroup);
        }

        [HttpPost("{groupId}/new-name")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> UpdateGroupNewNameAsync(
            int groupId,
            [FromQuery] string newGroupName
        )
        {
            // The new name is forwarded exactly as bound from the query string, and a null result
            // means no group had that id.
            var updatedGroup = await _groupsService.UpdateGroupNewNameAsync(
                groupId,
                newGroupName
            );
            if (updatedGroup == null)
            {
                return NotFound($"Group with ID {groupId} not found.");
            }
            return Ok(updatedGroup);
        }
    }
}
