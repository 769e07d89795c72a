/*
 * Returns one setting with an untyped value, a UI type hint and optional value options; its string
 * fields default to empty, not null.
 */
using System;

namespace api.Dtos.Setting
{
    public class SettingDto
    {
        public string SettingKey { get; set; } = string.Empty;
        public string SettingName { get; set; } = string.Empty;
        public object? SettingValue { get; set; }
        public string UiType { get; set; } = string.Empty;
        public DateTime UpdatedAt { get; set; }
        public object? ValueOptions { get; set; }
    }
}
