using System;

namespace api.Models;

/// <summary>
/// Property definition shared by groups through GroupProperty.
/// </summary>
public class Property
{
    public int PropertyId { get; set; } // Primary Key
    public string Name { get; set; }
    /// <summary>
    /// ValueType decides whether ItemPropertyValue uses Value or OptionId.
    /// </summary>
    public string ValueType { get; set; } // (text, number, option)
    public string Unit { get; set; }

    // Navigation
    public ICollection<GroupProperty> GroupProperties { get; set; } =
        new List<GroupProperty>();
}
