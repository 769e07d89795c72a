/*
 * A group with an optional code and name, one GroupDetails record, and a list of GroupProperty
 * links that starts empty.
 */
namespace api.Models;

public class Group
{
    public int GroupId { get; set; }
    public int? GroupCode { get; set; }
    public string? GroupName { get; set; }

    public GroupDetails GroupDetails { get; set; } // Navigation property

    public ICollection<GroupProperty> GroupProperties { get; set; } =
        new List<GroupProperty>();
}
