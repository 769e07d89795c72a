using api.Settings;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace api.Services;

/// <summary>
/// Files live under ImagesStoragePath. URLs are built from the current request's scheme, host and
/// PathBase plus an "images/" prefix.
/// </summary>
public class ImagesService : IImagesService
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly StorageSettings _storageSettings;

    public ImagesService(IHttpContextAccessor httpContextAccessor, IOptions<StorageSettings> storageSettings)
    {
        _httpContextAccessor = httpContextAccessor;
        _storageSettings = storageSettings.Value;
    }

    /// <summary>
    /// Gets the absolute storage path from settings.
    /// </summary>
    private string GetStoragePath()
    {
        // Every public method reaches this through GetFullPath, so a missing setting makes each of
        // them throw.
        if (string.IsNullOrWhiteSpace(_storageSettings.ImagesStoragePath))
        {
            throw new InvalidOperationException("ImagesStoragePath is not configured in appsettings.");
        }

        // The root directory is created on first use.
        EnsureDirectoryExists(_storageSettings.ImagesStoragePath);
        return _storageSettings.ImagesStoragePath;
    }

    /// <summary>
    /// Normalizes relative path (removes "images/" prefix if present) and combines with storage path.
    /// </summary>
    private string GetFullPath(string relativePath)
    {
        // Normalize path separators
        var normalizedPath = relativePath.Replace('/', Path.DirectorySeparatorChar)
                                          .Replace('\\', Path.DirectorySeparatorChar);

        // Remove "images/" prefix if present (case-insensitive)
        var imagesPrefix = $"images{Path.DirectorySeparatorChar}";
        // URL-style paths and bare paths resolve to the same file. "images/items/5.png" and
        // "items/5.png" both give "<root>/items/5.png".
        var pathWithoutPrefix = normalizedPath.StartsWith(imagesPrefix, StringComparison.OrdinalIgnoreCase)
            ? normalizedPath.Substring(imagesPrefix.Length)
            : normalizedPath;

        return Path.Combine(GetStoragePath(), pathWithoutPrefix);
    }

    /// <summary>
    /// Converts a relative path to URL format (always uses "images/" prefix and forward slashes).
    /// </summary>
    private string GetRelativePathForUrl(string relativePath)
    {
        relativePath = relativePath.Replace("\\", "/");
        // If path already starts with "images/", keep it, otherwise add it
        if (!relativePath.StartsWith("images/", StringComparison.OrdinalIgnoreCase))
        {
            // "items\5.png" becomes "images/items/5.png".
            return Path.Combine("images", relativePath).Replace("\\", "/");
        }
        return relativePath;
    }

    private static void EnsureDirectoryExists(string path)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }

    private string GetBaseUrl()
    {
        // Without a current request, every part is empty and the base becomes "://".
        return $"{_httpContextAccessor.HttpContext?.Request.Scheme}://{_httpContextAccessor.HttpContext?.Request.Host}{_httpContextAccessor.HttpContext?.Request.PathBase}";
    }
    public List<string> GetFilesUrls(string relativePath)
    {
        var fullPath = GetFullPath(relativePath); // <<< مسار مطلق
        EnsureDirectoryExists(fullPath);

        if (!Directory.Exists(fullPath))
            return new List<string>();

        // Only top-level files are listed, in file system order.
        var files = Directory.GetFiles(fullPath);

        var baseUrl = GetBaseUrl();
        var urlPath = GetRelativePathForUrl(relativePath); // URL path always uses "images/" prefix

        return files
            .Select(file =>
            {
                var fileName = Path.GetFileName(file);
                return $"{baseUrl}/{urlPath}/{fileName}";
            })
            .ToList();
    }

    public async Task<string> UploadFileAsync(string relativePath, IFormFile file, string? fileName = null)
    {
        var fullPath = GetFullPath(relativePath); // <<< مسار مطلق

        if (!Directory.Exists(fullPath))
        {
            Directory.CreateDirectory(fullPath);
        }

        var extension = Path.GetExtension(file.FileName);
        // Without a fileName, a new GUID is used. The extension comes from the uploaded name and
        // may be empty.
        var finalFileNameWithoutExt = fileName ?? Guid.NewGuid().ToString();
        var finalFileName = finalFileNameWithoutExt + extension;

        // حذف أي ملف بنفس الاسم بصرف النظر عن الامتداد
        var existingFiles = Directory
            .GetFiles(fullPath, finalFileNameWithoutExt + ".*")
            .Where(f => Path.GetFileNameWithoutExtension(f) == finalFileNameWithoutExt);

        // Any file with the same base name is removed, whatever its extension. This leaves one
        // file per name, so "5.*" lookups find the new upload.
        foreach (var existingFile in existingFiles)
        {
            File.Delete(existingFile);
        }

        var newFilePath = Path.Combine(fullPath, finalFileName);
        // FileMode.Create overwrites a file with the exact same name.
        using (var stream = new FileStream(newFilePath, FileMode.Create))
        {
            await file.CopyToAsync(stream);
        }

        var baseUrl = GetBaseUrl();
        var urlPath = GetRelativePathForUrl(relativePath); // URL path always uses "images/" prefix
        return $"{baseUrl}/{urlPath}/{finalFileName}";
    }

    /// <summary>
    /// Return codes: 2 means the URL is not absolute, 1 means no such file, 0 means deleted.
    /// </summary>
    public byte RemoveImage(string fileUrl)
    {
        if (!Uri.TryCreate(fileUrl, UriKind.Absolute, out var uri))
        {
            return 2;
        }

        // PathBase is stripped so the rest starts with "images/", which GetFullPath removes. The
        // URL's scheme and host are ignored.
        var virtualPath = uri.AbsolutePath.Substring(_httpContextAccessor.HttpContext?.Request.PathBase.Value?.Length ?? 0).TrimStart('/');

        var relativePath = virtualPath.Replace("/", Path.DirectorySeparatorChar.ToString());
        var fullPath = GetFullPath(relativePath); // <<< مسار مطلق

        if (!File.Exists(fullPath))
        {
            return 1;
        }

        File.Delete(fullPath);
        return 0;
    }

    /// <summary>
    /// Gets a file URL matching the given wildcard path pattern.
    /// </summary>
    /// <param name="wildcardPath">Path with wildcard (e.g., "images/items/123.*")</param>
    /// <returns>The full URL of the matching file, or null if none found</returns>
    public string? GetFileUrl(string wildcardPath)
    {

        var filePath = GetFilePath(wildcardPath);
        if (filePath == null)
        {
            return null;
        }
        var imageDirectory = Path.GetDirectoryName(wildcardPath);
        var imageName = Path.GetFileName(filePath);

        var baseUrl = GetBaseUrl();
        // The URL keeps the pattern's directory but uses the matched file's real name, so the
        // extension is resolved.
        var relativeUrl = GetRelativePathForUrl(Path.Combine(imageDirectory!, imageName));

        return baseUrl + "/" + relativeUrl;
    }

    /// <summary>
    /// Returns the first match only. When several files match, which one is returned depends on
    /// file system order.
    /// </summary>
    public string? GetFilePath(string wildcardPath)
    {
        // Extract directory and filename pattern from wildcardPath
        var directory = Path.GetDirectoryName(wildcardPath);
        var filePattern = Path.GetFileName(wildcardPath);


        var fullPath = GetFullPath(directory!);
        // A missing directory is created, so lookups can leave empty folders behind.
        EnsureDirectoryExists(fullPath);
        if (!Directory.Exists(fullPath))
        {
            return null;
        }

        // Find first file matching the pattern
        return Directory.GetFiles(fullPath, filePattern).FirstOrDefault();


    }

    /// <summary>
    /// Removes a file from the specified wildcard path pattern.
    /// </summary>
    /// <param name="filePath">Path with wildcard (e.g., "images/items/123.*")</param>
    /// <returns>0: File deleted successfully, 1: File not found</returns>
    public byte RemoveImageByFilePath(string filePath)
    {
        var directory = Path.GetDirectoryName(filePath);
        var fileName = Path.GetFileName(filePath);

        // Unlike GetFilePath, this does not create the directory.
        var fullPath = GetFullPath(directory!);
        if (!Directory.Exists(fullPath))
        {
            return 1; 
        }

        // Only the first matching file is deleted, even if the pattern matches several.
        var matchingFile = Directory.GetFiles(fullPath, fileName).FirstOrDefault();
        if (matchingFile == null || !File.Exists(matchingFile))
        {
            return 1;
        }

        File.Delete(matchingFile);
        return 0; // Success
    }

}
