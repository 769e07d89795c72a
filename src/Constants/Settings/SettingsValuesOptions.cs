/*
 * Choice lists for select-type settings. Each entry is an anonymous object with Value and Label;
 * DisplayUnitOptions values are integers, LanguageOptions values are language-code strings.
 */
namespace api.Constants.Settings;

public static class SettingsValuesOptions
{
    public static readonly List<object> DisplayUnitOptions = new()
    {
        new { Value = 0, Label = "كل الوحدات" },
        new { Value = 1, Label = "الوحدة الصغرى" },
        new { Value = 2, Label = "الوحدة الكبرى" }
    };

    public static readonly List<object> LanguageOptions = new()
    {
        new { Value = "ar", Label = "العربية" },
        new { Value = "en", Label = "English" }
    };
}
