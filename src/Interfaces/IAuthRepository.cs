/*
 * Contract for customer authentication: login, registration, sending and checking verification
 * codes, and password reset. Most methods return nullable results, while SendVerification returns
 * a success flag paired with an optional error message.
 */
using api.Dtos.Auth;
using api.Models;

namespace api.Interfaces;

public interface IAuthRepository
{
    Task<ClientInfo?> Login(string identifier, string password);
    Task<RegisterResponseDto?> Register(string name, string identifier, string password, string email, string phoneNumber);
    Task<(bool Success, string? ErrorMessage)> SendVerification(string identifier);
    Task<ClientInfo?> VerifyAccount(string identifier, string verificationCode);
    Task<ForgetPasswordResponseDto?> ForgetPassword(string identifier);
    Task<ResetPasswordResponseDto?> ResetPassword(string identifier, string newPassword, string verificationCode);
}
