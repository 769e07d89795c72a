/*
 * Declares file helpers that map paths to URLs or file paths, list URLs under a path, upload an
 * IFormFile, and remove images, each removal returning a byte.
 */
using Microsoft.AspNetCore.Http;

namespace api.Services
{
    public interface IImagesService
    {
        string GetFileUrl(string path);
        string GetFilePath(string wildcardPath);
        List<string> GetFilesUrls(string path);
        Task<string> UploadFileAsync(string relativePath, IFormFile file, string? fileName = null);
        byte RemoveImageByFilePath(string filePath);
        byte RemoveImage(string fileUrl);
    }
}
