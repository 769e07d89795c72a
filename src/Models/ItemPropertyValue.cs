using System;

namespace api.Models;

/// <summary>
/// A property value for one item, matched through TypeId.
/// </summary>
public class ItemPropertyValue
{
    public int ItemPropertyValueId { get; set; } // Primary Key

    public int TypeId { get; set; }
    public Item Item { get; set; }

    public int GroupPropertyId { get; set; }
    public GroupProperty GroupProperty { get; set; }

    /// <summary>
    /// Value holds free text; OptionId is used when an option is picked.
    /// </summary>
    public string Value { get; set; }

    // اگر ValueType در GroupProperty = "option" باشه → این فیلد OptionId خواهد بود (FK به PropertyOption)
    public int? OptionId { get; set; }
    public PropertyOption Option { get; set; }
}
