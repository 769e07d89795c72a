/*
 * Builds relative paths for an item's image folder under "items/{unitId}", using the platform's
 * path separator.
 */
namespace api.Helpers
{
    public static class ItemImageHelper
    {
        public static string GetItemImagePath(int unitId)
        {
            // "1.*" is a wildcard for a file named 1 with any extension, so callers must resolve
            // it with a file search, not open it directly.
            return (Path.Combine("items", $"{unitId}", "1.*"));
        }

        public static string GetItemImagesDirectory(int unitId)
        {
            return(Path.Combine("items", $"{unitId}"));
        }
    }

}
