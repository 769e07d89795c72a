/*
 * Holds a GenFileId with an optional code and name.
 */
namespace api.Models;

public class Hall
{
    public int GenFileId { get; set; }
    public int? GenFileCode { get; set; }
    public string? GenFileName { get; set; }
}
