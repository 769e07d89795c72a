/*
 * Result of a forgotten-password request: status code, success flag and message.
 */
namespace api.Dtos.Auth
{
    public class ForgetPasswordResponseDto
    {
        public int Status { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; } = string.Empty;
    }
}
