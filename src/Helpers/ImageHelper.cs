/*
 * Maps a file path's extension to an image MIME type, falling back to the generic binary type.
 */
using api.Extensions;
using api.Models;


namespace api.Helpers
{
    public static class ImageHelper
    {
        public static string GetMimeType(string filePath)
        {
            // Lower-casing means ".JPG" and ".jpg" give the same result. A path with no extension
            // yields an empty string and hits the fallback.
            string ext = Path.GetExtension(filePath).ToLowerInvariant();
            return ext switch
            {
                ".jpg" or ".jpeg" => "image/jpeg",
                ".png" => "image/png",
                ".gif" => "image/gif",
                ".bmp" => "image/bmp",
                ".webp" => "image/webp",               
                _ => "application/octet-stream"        
            };
            
           
        }

    }
}
