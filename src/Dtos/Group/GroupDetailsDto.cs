/*
 * Has the same fields as GroupDto plus an optional NewGroupName and an IsStopped flag that
 * defaults to false.
 */
namespace api.Dtos.Group
{
    public class GroupDetailsDto
    {
        public int GroupId { get; set; }
        public int? GroupCode { get; set; }
        public string GroupName { get; set; }
        public string ImageUrl { get; set; }
        public string? NewGroupName { get; set; }
        public bool IsStopped { get; set; }
    }
}
