/*
 * Pairs an optional payment method Code with an optional Name.
 */
namespace api.Models;

public class PaymentMethod
{
    public string? Code { get; set; }
    public string? Name { get; set; }
}
