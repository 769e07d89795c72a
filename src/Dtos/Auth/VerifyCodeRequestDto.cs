/*
 * Request to check a verification code for an email or phone number, with the code mandatory.
 */
using System.ComponentModel.DataAnnotations;

namespace api.Dtos.Auth
{
    public class VerifyCodeRequestDto
    {
        [EmailAddress(ErrorMessage = "Invalid email format")]
        public string? Email { get; set; }

        [Phone(ErrorMessage = "Invalid phone format")]
        public string? PhoneNumber { get; set; }

        /// <summary>
        /// MinLength counts characters, so "12ab" passes and "123" fails; the required keyword also
        /// forces setting it at construction.
        /// </summary>
        [Required(ErrorMessage = "Verification code is required")]
        [MinLength(4, ErrorMessage = "Verification code must be at least 4 digits")]
        public required string VerificationCode { get; set; }

        public bool HasValidContact()
        {
            return !string.IsNullOrWhiteSpace(Email) || !string.IsNullOrWhiteSpace(PhoneNumber);
        }
    }
}
