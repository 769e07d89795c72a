using System.ComponentModel.DataAnnotations.Schema;

namespace api.Models;

/// <summary>
/// A key/value setting whose value is stored as a nullable string, with ValueType and UiType text
/// describing it.
/// </summary>
public class Setting
{
    public int SettingId { get; set; }

    public string SettingKey { get; set; } = string.Empty;
    public string SettingName { get; set; } = string.Empty;

    public string? SettingValue { get; set; }
    public string ValueType { get; set; } = string.Empty;
    public string UiType { get; set; } = string.Empty;

    /// <summary>
    /// NotMapped keeps this out of the database, so options must be filled in code after loading.
    /// </summary>
    [NotMapped]
    public object? ValueOptions { get; set; }

    public DateTime UpdatedAt { get; set; }
}
