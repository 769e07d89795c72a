/*
 * A property attached to a group, with its type taken from Constants.Properties and its list of
 * selectable options. CreateGroupPropertyDto carries only the two ids needed to make that link.
 */
using api.Dtos.PropertyOption;
using api.Constants;

namespace api.Dtos.GroupProperty
{
    public class GroupPropertyDto
    {
        public int GroupPropertyId { get; set; }
        public int? GroupId { get; set; }
        public int PropertyId { get; set; }
        public string Name { get; set; }
        public Constants.Properties.PropertyType PropertyType { get; set; }
        public List<PropertyOptionDto> Options { get; set; } = new List<PropertyOptionDto>();
    }

    public class CreateGroupPropertyDto
    {
        public int? GroupId { get; set; }
        public int PropertyId { get; set; }
    }
}
