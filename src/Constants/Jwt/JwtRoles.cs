/*
 * Role names; WishlistsController compares role claims against these same Customer and Guest
 * literals.
 */
namespace api.Constants.Jwt;

public static class JwtRoles
{
    public const string Customer = "Customer";
    public const string Guest = "Guest";
    public const string Admin = "Admin";
}
