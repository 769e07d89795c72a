/*
 * A named property with a PropertyType and the GroupProperty links that attach it to groups; the
 * link list starts empty.
 */
using api.Constants.Properties;

namespace api.Models;

public partial class Property
{
    public int PropertyId { get; set; }
    public string? Name { get; set; }

    public PropertyType PropertyType { get; set; }
    
    public ICollection<GroupProperty> GroupProperties { get; set; } = new List<GroupProperty>();
}
