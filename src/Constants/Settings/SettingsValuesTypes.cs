/*
 * Type names a setting's ValueType can hold; DefaultSettings uses only int, bool and string.
 */
using System;

namespace api.Constants.Settings;

public static class SettingsValuesTypes
{
    public const string Integer = "int";
    public const string Decimal = "decimal";
    public const string Boolean = "bool";
    public const string String = "string";
    public const string DateTime = "datetime";
}
