/*
 * Handles customer authentication: password login, guest tokens, registration, verification codes
 * and password reset. Each action except guest login checks the model state and requires an email
 * or a phone number, with the email used as the identifier when it is non-null. IAuthRepository
 * does the credential and code work, and JwtService issues the tokens. On login, a caller who
 * arrives with a guest token has that guest's cart and wishlist moved to the real client before
 * the customer token is issued.
 */
using System.Security.Claims;
using api.Dtos.Auth;
using api.Interfaces;
using api.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers;

[ApiController]
[Route("api/auth")]
public class AuthController : ControllerBase
{
    private readonly IAuthRepository _authRepository;
    private readonly ICartsRepository _cartsRepository;
    private readonly IWishlistsRepository _wishlistsRepository;
    private readonly JwtService _jwtService;

    public AuthController(IAuthRepository authRepository, ICartsRepository cartsRepository, IWishlistsRepository wishlistsRepository, JwtService jwtService)
    {
        _authRepository = authRepository;
        _cartsRepository = cartsRepository;
        _wishlistsRepository = wishlistsRepository;
        _jwtService = jwtService;
    }

    /// <summary>
    /// AllowAnonymous lets callers without a token log in, while the Customer scheme still reads a
    /// token if one is sent, so User can carry the guest's claims checked below.
    /// </summary>
    [HttpPost("login")]
    [Authorize(AuthenticationSchemes = "Customer")]
    [AllowAnonymous]
    public async Task<IActionResult> LoginClient([FromBody] LoginRequestDto request)
    {
        if (!ModelState.IsValid)
            return BadRequest(ModelState);

        if (string.IsNullOrWhiteSpace(request.Email) && string.IsNullOrWhiteSpace(request.PhoneNumber))
        {
            return BadRequest("You must provide an email or a phone number.");
        }

        // When both are given, the email wins and the phone number is ignored.
        var identifier = request.Email ?? request.PhoneNumber;

        var clientInfo = await _authRepository.Login(identifier, request.Password);
        if (clientInfo is null)
        {
            return Unauthorized(new { message = "Invalid credentials" });
        }

        var userRole = User.FindFirst(ClaimTypes.Role)?.Value;
        // Only a Guest role triggers the transfer; a customer logging in again, or a caller with
        // no token, skips it.
        if (userRole == "Guest")
        {
            var userIdClaim = User.FindFirst(ClaimTypes.NameIdentifier)?.Value;
            if (!string.IsNullOrWhiteSpace(userIdClaim))
            {
                // The guest's string id (the GUID from guest-login) is the source, and the integer
                // ClientId is the target. Both transfers finish before the new token is issued.
                await _cartsRepository.TransferGuestCartToUser(userIdClaim, clientInfo.ClientId);
                await _wishlistsRepository.TransferGuestWishlistToUser(userIdClaim, clientInfo.ClientId);
            }
        }

        // The response returns both the client record and the token, so the client can replace its
        // guest token.
        var token = _jwtService.GenerateCustomerToken(clientInfo);
        return Ok(new { user = clientInfo, authToken = token });
    }

    [HttpPost("guest-login")]
    public IActionResult GuestLogin()
    {
        // Each guest gets a new random GUID as its id; nothing is stored here, so the id exists
        // only inside the issued token.
        var guestId = Guid.NewGuid().ToString();
        var token = _jwtService.GenerateGuestToken(guestId);
        return Ok(new { authToken = token });
    }

    [HttpPost("register")]
    public async Task<IActionResult> RegisterClient([FromBody] RegisterRequestDto request)
    {
        if (!ModelState.IsValid)
            return BadRequest(ModelState);

        if (string.IsNullOrWhiteSpace(request.Email) && string.IsNullOrWhiteSpace(request.PhoneNumber))
        {
            return BadRequest("You must provide an email or a phone number.");
        }

        // The second argument is the identifier (email first, else phone), while the raw email and
        // phone are also passed on their own.
        var registerResult = await _authRepository.Register(
            request.Name,
            request.Email ?? request.PhoneNumber,
            request.Password,
            request.Email,
            request.PhoneNumber
        );

        // Only Status 2 is sent as a 500; any other status returns 200 with the same result body.
        if (registerResult.Status == 2)
        {
            return StatusCode(500, registerResult);
        }

        return Ok(registerResult);
    }

    [HttpPost("send-verification")]
    public async Task<IActionResult> SendVerification([FromBody] SendCodeVerificationDto request)
    {
        if (!ModelState.IsValid)
            return BadRequest(ModelState);

        if (string.IsNullOrWhiteSpace(request.Email) && string.IsNullOrWhiteSpace(request.PhoneNumber))
        {
            return BadRequest("You must provide an email or a phone number.");
        }

        var identifier = request.Email ?? request.PhoneNumber;

        var (success, error) = await _authRepository.SendVerification(identifier);

        if (!success)
        {
            return StatusCode(500, new { message = error ?? "Failed to send verification code" });
        }

        return Ok(new { message = "Verification code sent successfully" });
    }

    [HttpPost("verify-account")]
    public async Task<IActionResult> VerifyAccount([FromBody] VerifyCodeRequestDto request)
    {
        if (!ModelState.IsValid)
            return BadRequest(ModelState);

        if (string.IsNullOrWhiteSpace(request.Email) && string.IsNullOrWhiteSpace(request.PhoneNumber))
        {
            return BadRequest("You must provide an email or a phone number.");
        }

        var identifier = request.Email ?? request.PhoneNumber;

        // A null result, whether from a wrong code or an unknown identifier, becomes a 404.
        var verifiedClientInfo = await _authRepository.VerifyAccount(identifier, request.VerificationCode);

        if (verifiedClientInfo == null)
        {
            return NotFound(new { message = "Invalid verification code or identifier" });
        }

        return Ok(verifiedClientInfo);
    }

    [HttpPost("forget-password")]
    public async Task<IActionResult> ForgetPassword([FromBody] ForgetPasswordRequestDto request)
    {
        if (!ModelState.IsValid)
            return BadRequest(ModelState);

        if (string.IsNullOrWhiteSpace(request.Email) && string.IsNullOrWhiteSpace(request.PhoneNumber))
        {
            return BadRequest("You must provide an email or a phone number.");

        }

        var identifier = request.Email ?? request.PhoneNumber;
        var forgetPasswordResult = await _authRepository.ForgetPassword(identifier);

        if (!forgetPasswordResult.Success)
        {
            // A failure with Status 1 becomes 404, and any other failure becomes 500; the result
            // object is the body in every case.
            if (forgetPasswordResult.Status == 1)
            {
                return NotFound(forgetPasswordResult);
            }

            return StatusCode(500, forgetPasswordResult);
        }

        return Ok(forgetPasswordResult);
    }

    [HttpPost("reset-password")]
    public async Task<IActionResult> ResetPassword([FromBody] ResetPasswordRequestDto request)
    {
        if (!ModelState.IsValid)
            return BadRequest(ModelState);

        if (string.IsNullOrWhiteSpace(request.Email) && string.IsNullOrWhiteSpace(request.PhoneNumber))
        {
            return BadRequest("You must provide an email or a phone number.");

        }

        var identifier = request.Email ?? request.PhoneNumber;
        var resetPasswordResult = await _authRepository.ResetPassword(identifier, request.NewPassword, request.VerificationCode);

        // Every failed reset is reported as 404, whatever the reason in the result.
        if (!resetPasswordResult.Success)
        {
            return NotFound(resetPasswordResult);
        }

        return Ok(resetPasswordResult);
    }
}
