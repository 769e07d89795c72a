/*
 * Custom claim type name under which a price identifier is carried.
 */
namespace api.Constants.Jwt;

public static class MyClaimTypes
{
    public const string PriceId = "PriceId";
}
