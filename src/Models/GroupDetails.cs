/*
 * Extra data for one Group, tied by GroupId: a new name and a stopped flag.
 */
namespace api.Models;

public class GroupDetails
{
    public int GroupDetailsId { get; set; }
    public int GroupId { get; set; } // Foreign Key to Group
    public string NewGroupName { get; set; }
    public bool IsStopped { get; set; }
}
