/*
 * Maps a stored setting to its DTO, converting the stored value according to the setting's
 * ValueType.
 */
using api.Dtos.Setting;
using api.Helpers;
using api.Models;

namespace api.Mappers
{
    public static class SettingMappers
    {
        public static SettingDto ToDto(this Setting setting)
        {
            {
                // A null SettingValue stays null and GetSettingValue is not called for it. Every
                // other field is copied as is.
                return new SettingDto
                {
                    SettingKey = setting.SettingKey,
                    SettingName = setting.SettingName,
                    SettingValue = setting.SettingValue != null ? setting.SettingValue.GetSettingValue(setting.ValueType) : null,
                    UiType = setting.UiType,
                    UpdatedAt = setting.UpdatedAt,
                    ValueOptions = setting.ValueOptions
                };
            }
        }
    }
}
