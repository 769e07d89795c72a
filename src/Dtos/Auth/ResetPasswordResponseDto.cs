/*
 * Outcome of a password reset, with an optional client record.
 */
using api.Models;

namespace api.Dtos.Auth
{
    public class ResetPasswordResponseDto
    {
      public bool Success { get; set; }
      public string Message { get; set; } = string.Empty;
      public ClientInfo? ClientInfo { get; set; }
    }
}
