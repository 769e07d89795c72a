/*
 * Request that names the account by email, phone number, or both.
 */
using System.ComponentModel.DataAnnotations;

namespace api.Dtos.Auth
{
    public class ForgetPasswordRequestDto
    {
        [EmailAddress(ErrorMessage = "Invalid email format")]
        public string? Email { get; set; }

        [Phone(ErrorMessage = "Invalid phone format")]
        public string? PhoneNumber { get; set; }

        /// <summary>
        /// The format attributes accept null, so this is what requires at least one non-blank
        /// contact.
        /// </summary>
        public bool HasValidContact()
        {
            return !string.IsNullOrWhiteSpace(Email) || !string.IsNullOrWhiteSpace(PhoneNumber);
        }
    }
}
