/*
 * Turns a setting's stored string into a typed value based on its type name, and attaches the
 * allowed options to settings whose key has a fixed choice list.
 */
using api.Constants.Settings;
using api.Models;
using System;

namespace api.Helpers
{
    public static class SettingHelper
    {

        /// <summary>
        /// The type names must match exactly in lower case. Unknown names return the raw string.
        /// Failed parses give 0, MinValue or false instead of throwing.
        /// </summary>
        public static object GetSettingValue(this string value, string valueType)
        {
            return valueType switch
            {
                "int" => int.TryParse(value, out var i) ? i : 0,
                "decimal" => decimal.TryParse(value, out var d) ? d : 0,
                "datetime" => DateTime.TryParse(value, out var dt) ? dt : DateTime.MinValue,
                "bool" => bool.TryParse(value, out var b) && b,
                "string" => value,
                _ => value // fallback
            };
        }
        public static Setting AssignValueOptions(this Setting setting)
        {
            // Any other key sets ValueOptions to null, which clears options assigned before.
            setting.ValueOptions = setting.SettingKey switch
            {
                // display_unit_type
                "display_unit_type" => SettingsValuesOptions.DisplayUnitOptions,
                // default language
                "default_language" => SettingsValuesOptions.LanguageOptions,
                _ => null
            };

            // The same instance is mutated and returned so the call can be chained.
            return setting;
        }

    }
}
