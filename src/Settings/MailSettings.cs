/*
 * Mail server options: Host must be set when the object is created, and Port defaults to 0.
 */
namespace api.Settings
{
    public class MailSettings
    {
        public required string Host { get; set; }
        public int Port { get; set; }
    }
}
