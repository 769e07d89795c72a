/*
 * Optional info and video URLs and a description attached to one TypeId.
 */
namespace api.Models;

public partial class TypeDetails
{
    public int TypeDetailsId { get; set; }
    public int TypeId { get; set; }
    public string? InfoUrl { get; set; }
    public string? VideoUrl { get; set; }
    public string? Description { get; set; }
}
