/*
 * Sign-up data: name and password are required, while email and phone are optional. The format
 * attributes accept null, so a request with no contact at all still validates.
 */
using System.ComponentModel.DataAnnotations;

namespace api.Dtos.Auth
{
    public class RegisterRequestDto
    {
        [Required(ErrorMessage = "Name is required")]
        public required string Name { get; set; }

        [EmailAddress(ErrorMessage = "Invalid email format")]
        public string? Email { get; set; }

        [Phone(ErrorMessage = "Invalid phone format")]
        public string? PhoneNumber { get; set; }

        [Required(ErrorMessage = "Password is required")]
        public required string Password { get; set; }
    }
}
