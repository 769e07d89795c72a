/*
 * Minimal group shape: an id, an optional numeric code, a name and an image URL.
 */
namespace api.Dtos.Group
{
    public class GroupDto
    {
        public int GroupId { get; set; }
        public int? GroupCode { get; set; }
        public string GroupName { get; set; }
        public string ImageUrl { get; set; }
    }
}
