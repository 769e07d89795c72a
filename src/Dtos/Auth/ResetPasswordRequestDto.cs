/*
 * New password and verification code, with an email or phone identifier. As in the other auth
 * requests, the format checks pass on null, so only NewPassword and VerificationCode are enforced.
 */
using System.ComponentModel.DataAnnotations;

namespace api.Dtos.Auth
{
    public class ResetPasswordRequestDto
    {
        [EmailAddress(ErrorMessage = "Invalid email format")]
        public string? Email { get; set; }

        [Phone(ErrorMessage = "Invalid phone format")]
        public string? PhoneNumber { get; set; }

        [Required(ErrorMessage = "New password is required")]
        public required string NewPassword { get; set; }

        [Required(ErrorMessage = "Verification code is required")]
        public required string VerificationCode { get; set; }
    }
}
