/*
 * Exposes endpoints under api/images that read, list, upload and delete image files by delegating
 * to IImagesService. Each call passes the service a folder name ("app" or "home") and, for
 * uploads, an optional fixed base name. The read endpoints carry no authorization attribute, while
 * uploads and deletion require the AdminOnly policy.
 */
using api.Helpers;
using api.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

[Route("api/images")]
[ApiController]
public class ImagesController : ControllerBase
{
    private readonly IImagesService _imagesService;

    public ImagesController(IImagesService imagesService)
    {
        _imagesService = imagesService;
    }

    [HttpGet("app-icon")]
    public IActionResult GetAppIcon()
    {
        // Retrieve the file path from the service
        var filePath = _imagesService.GetFilePath(Path.Combine("app", $"appicon.*"));

        // A null path and a path that no longer exists on disk both yield 404 before any read is
        // attempted.
        if (filePath == null || !System.IO.File.Exists(filePath))
        {
            return NotFound("App icon not found.");
        }

        // Get the MIME type
        string mimeType = ImageHelper.GetMimeType(filePath);

        // Read file bytes and return as file
        byte[] fileBytes = System.IO.File.ReadAllBytes(filePath);

        // The whole file has been buffered in memory and is sent with the MIME type that
        // ImageHelper derived from the path.
        return File(fileBytes, mimeType);
    }

    [HttpPost("app-icon")]
    [Authorize(Policy = "AdminOnly")]
    public async Task<IActionResult> UploadAppIcon(IFormFile file)
    {
        if (file == null || file.Length == 0)
            return BadRequest("No file uploaded.");
        // Passes the base name appicon, which the GET endpoint's appicon.* pattern searches for in
        // the same app folder.
        var imageUrl = await _imagesService.UploadFileAsync("app", file, "appicon");
        return Ok(imageUrl);
    }

    [HttpGet("home")]
    public IActionResult GetHomeImages()
    {
        var filesLinks=_imagesService.GetFilesUrls("home");
        return Ok(filesLinks);
    }

    [HttpPost("home")]
    [Authorize(Policy = "AdminOnly")]
    public async Task<IActionResult> UploadHomeImage(IFormFile file)
    {
        if (file == null || file.Length == 0)
            return BadRequest("No file uploaded.");
        var imageUrl = await _imagesService.UploadFileAsync("home", file, null);
        return Ok(imageUrl);
    }

    [HttpDelete("remove")]
    [Authorize(Policy = "AdminOnly")]
    public IActionResult RemoveImage(string fileUrl)
    {
        var statusCode = _imagesService.RemoveImage(fileUrl);

        // Service status codes: 2 means a malformed URL, 1 means no such file, and any other value
        // counts as success.
        if (statusCode == 2)
            return BadRequest("Invalid file URL.");
        if (statusCode == 1)
            return NotFound("File not found.");

        return Ok("File deleted successfully.");
    }
}
