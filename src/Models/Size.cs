/*
 * Gives Size an optional NameEng and nullable update user and date fields.
 */
namespace api.Models;

public partial class Size
{
    public string? NameEng { get; set; }
    public int? UpdateUserId { get; set; }
    public int? IntUpdateDate { get; set; }
}
