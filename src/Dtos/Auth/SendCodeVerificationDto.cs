/*
 * Request to send a verification code to an email or phone number.
 */
using System.ComponentModel.DataAnnotations;

namespace api.Dtos.Auth
{
    public class SendCodeVerificationDto
    {
        [EmailAddress(ErrorMessage = "Invalid email format")]
        public string? Email { get; set; }

        [Phone(ErrorMessage = "Invalid phone format")]
        public string? PhoneNumber { get; set; }

        /// <summary>
        /// True when either field has non-whitespace text; with both null the attributes pass but
        /// this check fails.
        /// </summary>
        public bool HasValidContact()
        {
            return !string.IsNullOrWhiteSpace(Email) || !string.IsNullOrWhiteSpace(PhoneNumber);
        }
    }
}
