/*
 * Authorization policy names. SqlJobController, UsersController and WishlistsController use the
 * AdminOnly and GuestOrCustomer values as string literals.
 */
namespace api.Constants.Jwt;

public class Policies
{
    public const string Anonymous       = "Anonymous";
    public const string AdminOnly       = "AdminOnly";
    public const string GuestOrCustomer = "GuestOrCustomer";
    public const string CustomerOnly    = "CustomerOnly";
    public const string CustomerOrAdmin = "CustomerOrAdmin";
}
