/*
 * Lowercase folder-name strings for stored images, one per area: items, kinds, groups, orders,
 * home, app icon and payments.
 */
namespace api.Constants.Images;

public static class ImageDirectories
{
    public const string Items = "items";
    public const string Kinds = "kinds";
    public const string Groups = "groups";
    public const string Orders = "orders";
    public const string Home = "home";
    public const string AppIcon = "app";
    public const string Payments = "payments";
}
