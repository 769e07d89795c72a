/*
 * Serves kind listings and admin edits through IKindsService, and stores kind images through
 * IImagesService. The public list can be narrowed by an optional groupId. Details, image upload,
 * the stop flag and renaming need the AdminOnly policy. When a service update returns null, the
 * action answers 404 with the kind id in the message.
 */
using api.Interfaces;
using api.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers
{
    [ApiController]
    [Route("api/kinds")]
    public class KindsController : ControllerBase
    {
        private readonly IKindsService _kindsService;
        private readonly IImagesService _imagesService;

        public KindsController(IKindsService kindsService, IImagesService imagesService)
        {
            _kindsService = kindsService;
            _imagesService = imagesService;
        }

        [HttpGet]
        public async Task<IActionResult> GetAllKindsAsync([FromQuery] int? groupId)
        {
            // groupId stays null when the query string omits it, and the service receives that
            // null as is.
            var kinds = await _kindsService.GetAllKindsAsync(groupId);
            return Ok(kinds);
        }

        [HttpGet("details")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> GetAllKindsDetailsAsync()
        {
            var kinds = await _kindsService.GetAllKindsDetailsAsync();
            return Ok(kinds);
        }

        [HttpPost("{kindId}/images")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> UploadKindImage([FromRoute] int kindId, IFormFile file)
        {
            // A missing form file or a zero-byte upload is rejected before anything is stored.
            if (file == null || file.Length == 0)
            {
                return BadRequest("No file uploaded.");
            }

            // The image goes under the "kinds" folder name, with the kind id as text for the name
            // argument, and the path the service returns is sent back. The kind id is not checked
            // against existing kinds here.
            var path = await _imagesService.UploadFileAsync("kinds", file, kindId.ToString());

            return Ok(path);
        }

        [HttpPost("{kindId}/is-stopped")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> UpdateKindIsStoppedAsync(int kindId, [FromQuery] bool isStopped)
        {
            var kind = await _kindsService.UpdateKindIsStoppedAsync(kindId, isStopped);
            if (kind == null)
            {
                return NotFound($"Kind with ID {kindId} not found.");
            }
            return Ok(kind);
        }

        [HttpPost("{kindId}/new-name")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> UpdateKindNewNameAsync(int kindId, [FromQuery] string newKindName)
        {
            // newKindName is read from the query string, not the body.
            var kind = await _kindsService.UpdateKindNewNameAsync(kindId, newKindName);
            if (kind == null)
            {
                return NotFound($"Kind with ID {kindId} not found.");
            }
            return Ok(kind);
        }
    }
}
