/*
 * Permission code that allows a sale when the stored quantity would go below zero.
 */
namespace api.Constants.Powers;

public static class PowersCodes
{
    public const string AllowSellLessThanZero = "allow_sale_with_minus_store_qty";
}
