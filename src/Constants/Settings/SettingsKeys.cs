/*
 * Key strings that identify each application setting. Each of the 23 values is also the SettingKey
 * of exactly one entry in DefaultSettings.All, where its default value, value type and UI type are
 * set.
 */
namespace api.Constants.Settings;

public static class SettingsKeys
{
    public const string SiteName = "site_name";
    public const string DefaultItemsPerPage = "default_items_per_page";
    /// <summary>
    /// The stored key is no_columns although the constant is NumberOfColumns; lookups match the
    /// string value.
    /// </summary>
    public const string NumberOfColumns = "no_columns";
    public const string UseOuterDb = "use_outer_db";
    public const string ContactEmail = "contact_email";
    public const string ContactTel = "contact_tel";
    public const string ContactWhatsApp = "contact_whatsapp";
    public const string ContactAddress = "contact_address";
    public const string OffersBanner = "offers_banner";
    public const string OffersBannerContent = "offers_banner_content";
    /// <summary>
    /// Valid values are the Value strings in SettingsValuesOptions.LanguageOptions, "ar" or "en".
    /// </summary>
    public const string DefaultLanguage = "default_language";
    public const string AttachOrderImage = "attach_order_image";
    public const string PrimaryColor = "primary_color";
    public const string SecondaryColor = "secondary_color";
    /// <summary>
    /// Holds one of the integer Value codes from DisplayUnitOptions, 0 to 2, stored as text with
    /// default "0".
    /// </summary>
    public const string DisplayUnitType = "display_unit_type";
    public const string SenderEmail = "sender_email";
    public const string SenderPassword = "sender_password";
    public const string SenderDisplayName = "sender_display_name";
    public const string UseColorsAndSizes = "use_colors_and_sizes";
    public const string PriceDecimalPlaces = "price_decimal_places";
    public const string SumItemInCart = "sum_item_in_cart";
    public const string DefaultPriceClass = "default_price_class";
    public const string HideUnavailableItems = "hide_unavailable_items";
}
