/*
 * Base URL of the SMS sending service's API; it ends with a slash.
 */
namespace api.Constants.SMS;

public static class SMSConstants
{
    public const string BaseUrl = "https://smsmisr.com/api/SMS/";
}
