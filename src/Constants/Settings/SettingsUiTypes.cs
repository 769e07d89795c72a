/*
 * Editing-control kinds a setting's UiType can name; DefaultSettings uses every one except date.
 */
namespace api.Constants.Settings;
public static class SettingsUiTypes
{
    public const string Text = "text";
    public const string Number = "number";
    public const string Password = "password";
    public const string Boolean = "bool";
    public const string Color = "color";
    public const string Date = "date";
    public const string Select = "select";
}
