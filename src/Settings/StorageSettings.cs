/*
 * Holds the root path for stored images; it starts as empty rather than null.
 */
namespace api.Settings
{
    public class StorageSettings
    {
        public string ImagesStoragePath { get; set; } = string.Empty;
    }
}
