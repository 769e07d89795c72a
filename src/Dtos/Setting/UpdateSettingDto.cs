/*
 * Carries only the new untyped value for a setting; null is allowed.
 */
namespace api.Dtos.Setting
{
    public class UpdateSettingDto
    {
        public object? SettingValue { get; set; }
    }
}
