namespace api.Models;

/// <summary>
/// One allowed value for a GroupProperty.
/// </summary>
public class PropertyOption
{
    public int PropertyOptionId { get; set; } // Primary Key

    // Relation با GroupProperty
    public int GroupPropertyId { get; set; }
    public GroupProperty GroupProperty { get; set; }

    public string OptionValue { get; set; }
}
