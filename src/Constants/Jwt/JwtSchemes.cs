/*
 * Authentication scheme names for customer and admin tokens; their values match JwtRoles.
 */
namespace api.Constants.Jwt;

public static class JwtSchemes
{
    public const string Customer  = "Customer";
    public const string Admin     = "Admin";
}
