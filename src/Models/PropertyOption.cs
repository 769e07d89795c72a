/*
 * One allowed Value, empty by default, belonging to a GroupProperty through GroupPropertyId.
 */
namespace api.Models;

public partial class PropertyOption
{
    public int OptionId { get; set; }
    public string Value { get; set; } = string.Empty;
    public int GroupPropertyId { get; set; }
    public GroupProperty GroupProperty { get; set; }
}
