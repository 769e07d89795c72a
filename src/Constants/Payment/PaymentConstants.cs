/*
 * Live and test base URLs of the payment gateway's HTTP API.
 */
namespace api.Constants.Payment;

public static class PaymentConstants
{
    public const string BaseUrl     = "https://api.kashier.io";
    public const string TestBaseUrl = "https://test-api.kashier.io";
}
