using api.Models;

namespace api.Models;

/// <summary>
/// Attaches a Property to a Group, with its own allowed options.
/// </summary>
public class GroupProperty
{
    public int GroupPropertyId { get; set; } // Primary Key

    /// <summary>
    /// GroupId is nullable, so a row may exist without a group.
    /// </summary>
    public int? GroupId { get; set; }
    public Group Group { get; set; }

    // Relation با جدول Property
    public int PropertyId { get; set; }
    /// <summary>
    /// PropertyId is required, unlike GroupId.
    /// </summary>
    public Property Property { get; set; }

    // لیست مقادیر پیش فرض
    public ICollection<PropertyOption> Options { get; set; } =
        new List<PropertyOption>();
}
