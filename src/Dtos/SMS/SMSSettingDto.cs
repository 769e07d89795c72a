/*
 * Carries SMS gateway credentials, the sender id and whether SMS verification is switched on.
 */
namespace api.Dtos.SMS
{
    public class SMSSettingDto
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string SenderId { get; set; }
        public bool UseSmsVerification { get; set; }

    }
}
