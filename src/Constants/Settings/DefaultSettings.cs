/*
 * Supplies the built-in default value for every application setting as a list of Setting objects.
 * Each entry pairs a key from SettingsKeys with an Arabic display name, a value stored as text, a
 * ValueType from SettingsValuesTypes that says how to read that text, and a UiType from
 * SettingsUiTypes that picks the editing control. Select-type entries hold a value drawn from the
 * matching list in SettingsValuesOptions, for example display_unit_type "0" from
 * DisplayUnitOptions and default_language "ar" from LanguageOptions.
 */
using api.Models;

namespace api.Constants.Settings;

/// <summary>
/// The 23 entries match the 23 constants in SettingsKeys one to one, so a setting added in only one
/// of the two places has either no default here or no named key there.
/// </summary>
public static class DefaultSettings
{
    /// <summary>
    /// Being static readonly fixes only the reference: the list and every Setting in it are single
    /// shared instances built once, so a caller that changes an entry or adds to the list changes
    /// it for every later reader. Each UpdatedAt is read from the clock during type initialization,
    /// so all entries carry nearly the same moment, that of first use of this class, not of any
    /// later save.
    /// </summary>
    public static readonly List<Setting> All =
    [
        new()
        {
            // Values are kept as strings whatever their type: integers as digits such as "20",
            // booleans as "True" or "False" in the form bool.ToString produces, colors as hex
            // strings such as "#15699E". A reader converts them by ValueType; for example
            // default_items_per_page has ValueType int, so "20" parses to 20, while offers_banner
            // has ValueType bool, so "False" parses to false.
            SettingKey = "site_name",
            SettingName = "اسم الموقع",
            SettingValue = "Demo Shop",
            ValueType = "string",
            UiType = "text",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "default_items_per_page",
            SettingName = "عدد الأصناف لكل صفحه",
            SettingValue = "20",
            ValueType = "int",
            UiType = "number",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "no_columns",
            SettingName = "عدد الأعمده في الصفحه",
            SettingValue = "4",
            ValueType = "int",
            UiType = "number",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "use_outer_db",
            SettingName = "استخدام القاعده الخارجيه",
            SettingValue = "True",
            ValueType = "bool",
            UiType = "bool",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "contact_tel",
            SettingName = "رقم الهاتف",
            SettingValue = "0123456789",
            ValueType = "string",
            UiType = "text",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "contact_whatsapp",
            SettingName = "رقم الواتساب",
            SettingValue = "0123456789",
            ValueType = "string",
            UiType = "text",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "contact_email",
            SettingName = "البريد الإلكتروني",
            SettingValue = "info@demoshop.example",
            ValueType = "string",
            UiType = "text",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "contact_address",
            SettingName = "العنوان",
            SettingValue = "مصر",
            ValueType = "string",
            UiType = "text",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "offers_banner",
            SettingName = "شريط العروض",
            SettingValue = "False",
            ValueType = "bool",
            UiType = "bool",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "default_language",
            SettingName = "اللغة الافتراضية",
            SettingValue = "ar",
            ValueType = "string",
            UiType = "select",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "attach_order_image",
            SettingName = "ارفاق صورة مع الطلب",
            SettingValue = "False",
            ValueType = "bool",
            UiType = "bool",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "offers_banner_content",
            SettingName = "محتوى شريط العروض",
            SettingValue = "عروض حصرية لفترة محدودة",
            ValueType = "string",
            UiType = "text",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "primary_color",
            SettingName = "اللون الأساسي",
            SettingValue = "#15699E",
            ValueType = "string",
            UiType = "color",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "secondary_color",
            SettingName = "اللون الثانوي",
            SettingValue = "#BECCD5",
            ValueType = "string",
            UiType = "color",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "display_unit_type",
            SettingName = "الوحدة المعروضة",
            SettingValue = "0",
            ValueType = "int",
            UiType = "select",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "sender_email",
            SettingName = "البريد الإلكتروني للمرسل",
            SettingValue = "info@demoshop.example",
            ValueType = "string",
            UiType = "text",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "sender_password",
            SettingName = "كلمة مرور البريد الإلكتروني للمرسل",
            SettingValue = "password",
            ValueType = "string",
            UiType = "password",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "sender_display_name",
            SettingName = "اسم العرض للبريد الإلكتروني للمرسل",
            SettingValue = "Demo Shop",
            ValueType = "string",
            UiType = "text",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "use_colors_and_sizes",
            SettingName = "استخدام الألوان والمقاسات",
            SettingValue = "False",
            ValueType = "bool",
            UiType = "bool",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "price_decimal_places",
            SettingName = "عدد الأرقام بعد العلامة العشرية في السعر",
            SettingValue = "2",
            ValueType = "int",
            UiType = "number",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "sum_item_in_cart",
            SettingName = "تجميع الصنف في السلة",
            SettingValue = "True",
            ValueType = "bool",
            UiType = "bool",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "default_price_class",
            SettingName = "فئة السعر الإفتراضية",
            SettingValue = "1",
            ValueType = "int",
            UiType = "number",
            UpdatedAt = DateTime.UtcNow
        },
        new()
        {
            SettingKey = "hide_unavailable_items",
            SettingName = "إخفاء المنتجات الغير المتاحة",
            SettingValue = "False",
            ValueType = "bool",
            UiType = "bool",
            UpdatedAt = DateTime.UtcNow
        }
    ];
}
