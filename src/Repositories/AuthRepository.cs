/*
 * Handles client sign-up, login, verification codes and password reset against the Clients table,
 * sending codes by email or, when the SMS setting allows it, by SMS. Phone identifiers are first
 * matched by IsPhone and rewritten by NormalizePhone, so stored numbers and lookups share one
 * form. Register calls SendVerification before saving. A new client therefore gets its code from
 * the returned tuple, while an existing one has its code written by both. A code stays on the
 * client row until VerifyAccount or ResetPassword matches it and sets it to null, and Login only
 * admits verified clients.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using api.Dtos.Auth;
using api.Interfaces;
using api.Models;
using api.Services;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories;
public class AuthRepository : IAuthRepository
{
    private readonly AppDbContext _context;
    private readonly ISettingService _settingService;
    private readonly IMailingService _emailService;
    private readonly ISMSService _smsService;

    public AuthRepository(AppDbContext context, ISettingService settingService
    , IMailingService emailService, ISMSService smsService)
    {
        _context = context;
        _settingService = settingService;
        _emailService = emailService;
        _smsService = smsService;
    }

    /// <summary>
    /// Reads the first SMS settings row; with no row, or a null flag, SMS verification counts as
    /// off.
    /// </summary>
    private async Task<bool> UseSmsVerificationAsync()
    {
        var setting = await _context.SMSSettings.FirstOrDefaultAsync();
            return setting?.UseSmsVerification ?? false;
    }

    /// <summary>
    /// Brings a phone to a leading-zero local form. All non-digits are removed, then a 0020 or 20
    /// prefix or a single leading 0 is stripped, and one 0 is put back. For example "+20 100 123
    /// 4567" becomes "201001234567", loses "20" and ends as "01001234567". "00201001234567" drops
    /// only three characters and keeps its own 0. Blank input comes back unchanged.
    /// </summary>
    private static string NormalizePhone(string? phone)
    {
        if (string.IsNullOrWhiteSpace(phone))
            return phone;

        phone = Regex.Replace(phone, @"[^\d]", "");

        if (phone.StartsWith("0020"))
            phone = phone[3..];
        else if (phone.StartsWith("20"))
            phone = phone[2..];
        else if (phone.StartsWith("0"))
            phone = phone[1..];

        if (!phone.StartsWith("0"))
            phone = "0" + phone;

        return phone;
    }

    /// <summary>
    /// Matches the identifier against either the email or the phone column together with the
    /// password, and returns null unless the client is verified. The result is the ClientInfo row
    /// with the same ClientId, which may itself be absent.
    /// </summary>
    public async Task<ClientInfo?> Login(string identifier, string password)
    {
        if (IsPhone(identifier))
            identifier = NormalizePhone(identifier);

        var client = await _context.Clients.FirstOrDefaultAsync(c => (c.Email == identifier || c.PhoneNumber == identifier) && c.Password == password);

        if (client == null || !client.IsEmailVerified)
            return null;

        return await _context.ClientInfos.FirstOrDefaultAsync(c => c.ClientId == client.ClientId);
    }

    /// <summary>
    /// Returns Status 0 on success, 1 when the identifier or email belongs to a verified account,
    /// and 2 when the code could not be sent. The phone number, when given, is the identifier the
    /// code goes to; otherwise the email is used. An unverified account with that identifier is
    /// reused: its name, password and code are overwritten and it stays unverified.
    /// </summary>
    public async Task<RegisterResponseDto> Register(string name, string identifier, string password, string email, string? phoneNumber)
    {
        // normalize phone if provided
        if (!string.IsNullOrWhiteSpace(phoneNumber))
            phoneNumber = NormalizePhone(phoneNumber);

        if (IsPhone(identifier))
            identifier = NormalizePhone(identifier);

        var mainId = !string.IsNullOrWhiteSpace(phoneNumber) ? phoneNumber : email;

        // check if client exists
        var existing = await _context.Clients.FirstOrDefaultAsync(c => c.Email == mainId || c.PhoneNumber == mainId);

        // An email given beside the phone must not belong to another verified account either.
        if (existing != null && existing.IsEmailVerified
            || !string.IsNullOrWhiteSpace(email) && await _context.Clients.AnyAsync(c => c.Email == email && c.IsEmailVerified))
        {
            return new RegisterResponseDto
            {
                Status = 1,
                Success = false,
                Message = "Email or phone number already exists"
            };
        }

        // generate & send verification
        var (sent, code) = await SendVerification(mainId);
        if (!sent)
        {
            return new RegisterResponseDto
            {
                Status = 2,
                Success = false,
                Message = "Failed to send verification code"
            };
        }

        // save new client only if not existing
        if (existing == null)
        {
            // Value needs the default_price_class setting to return a number; a null result throws
            // here.
            Nullable<int> defaultPriceClassSetting = await _settingService.GetIntAsync("default_price_class");

            var newClient = new Client
            {
                Name = name,
                Email = email,
                PhoneNumber = phoneNumber,
                Password = password,
                VerificationCode = code,
                PriceId = defaultPriceClassSetting!.Value,
                Uuid = Guid.NewGuid().ToString()
            };

            await _context.Clients.AddAsync(newClient);
        }
        else
        {
            existing.Name = name;
            existing.Password = password;
            existing.VerificationCode = code;
            existing.IsEmailVerified = false;
        }

        

        await _context.SaveChangesAsync();

        return new RegisterResponseDto
        {
            Status = 0,
            Success = true,
            Message = $"Verification code sent to {mainId}"
        };
    }

    public async Task<(bool Success, string? ErrorMessage)> SendVerification(string identifier)
    {
        if (IsPhone(identifier))
            identifier = NormalizePhone(identifier);

        var useSMS = await UseSmsVerificationAsync();

        // One fresh code per call; the code on the client row is replaced only if sending
        // succeeds.
        var code = GenerateCode();
        var sent = false;

        // Email is tested first, so an identifier with @ and a dot goes by mail. An identifier
        // that is neither email nor phone leaves sent false.
        if (IsEmail(identifier))
        {
            sent = await _emailService.SendEmailAsync(
                identifier,
                "Verify your email",
                $"Your verification code is {code}"
            );
        }
        else if (IsPhone(identifier) && useSMS)
        {
            sent = await _smsService.SendSMSAsync(
                identifier,
                $"Your verification code is {code}"
            );
        }
        else if (IsPhone(identifier) && !useSMS)
        {
            return (false, "SMS verification is disabled");
        }

        if (!sent)
            return (false, code);

        // update code if client exists
        var client = await _context.Clients.FirstOrDefaultAsync(c => c.Email == identifier || c.PhoneNumber == identifier);

        // With no matching client, as for a new registration, nothing is stored here and the
        // caller keeps the returned code. A successful send also marks an existing client
        // unverified again.
        if (client is not null)
        {
            client.VerificationCode = code;
            client.IsEmailVerified = false;
            await _context.SaveChangesAsync();
        }
        
        return (true, code);
    }

    /// <summary>
    /// Needs both the identifier and the stored code to match. On success the client is marked
    /// verified and the code is cleared so it cannot match again.
    /// </summary>
    public async Task<ClientInfo?> VerifyAccount(string identifier, string code)
    {
        if (IsPhone(identifier))
            identifier = NormalizePhone(identifier);

        var client = await _context.Clients.FirstOrDefaultAsync(c => (c.Email == identifier || c.PhoneNumber == identifier) && c.VerificationCode == code);

        if (client == null)
            return null;

        client.IsEmailVerified = true;
        client.VerificationCode = null;
        await _context.SaveChangesAsync();

        return await _context.ClientInfos.FirstOrDefaultAsync(c => c.ClientId == client.ClientId);
    }


    /// <summary>
    /// GetInt32 excludes its upper bound, so six digits give min 100000 and max 1000000. The code
    /// is then 100000 to 999999 and never starts with zero.
    /// </summary>
    private static string GenerateCode(int digits = 6)
    {
        var min = (int)Math.Pow(10, digits - 1);
        var max = (int)Math.Pow(10, digits);
        return System.Security.Cryptography.RandomNumberGenerator.GetInt32(min, max).ToString();
    }

    private static bool IsEmail(string input) => input.Contains("@") && input.Contains(".");
    /// <summary>
    /// Accepts an optional leading plus and 7 to 15 digits only. Spaces or dashes make it false, so
    /// callers leave such input unnormalized.
    /// </summary>
    private static bool IsPhone(string input) => System.Text.RegularExpressions.Regex.IsMatch(input, @"^\+?[0-9]{7,15}$");

    /// <summary>
    /// Returns Status 0 when a code was sent, 1 for an unknown identifier, 2 when the identifier is
    /// a phone and SMS is off, and 3 when sending fails. Unlike SendVerification, the client's
    /// verified flag is left as it is.
    /// </summary>
    public async Task<ForgetPasswordResponseDto> ForgetPassword(string identifier)
    {
        if (IsPhone(identifier))
            identifier = NormalizePhone(identifier);

        var client = await _context.Clients.FirstOrDefaultAsync(c => c.Email == identifier || c.PhoneNumber == identifier);

        if (client == null)
        {
            return new ForgetPasswordResponseDto
            {
                Status = 1,
                Success = false,
                Message = "Email or phone number not found"
            };
        }

        var useSMS = await UseSmsVerificationAsync();
        var code = GenerateCode();
        var sent = false;

        if (IsEmail(identifier))
        {
            sent = await _emailService.SendEmailAsync(
                identifier,
                "Reset your password",
                $"Your verification code is {code}"
            );
        }
        else if (IsPhone(identifier) && useSMS)
        {
            sent = await _smsService.SendSMSAsync(
                identifier,
                $"Your password reset code is {code}"
            );
        }
        else if (IsPhone(identifier) && !useSMS)
        {
            return new ForgetPasswordResponseDto
            {
                Status = 2,
                Success = false,
                Message = "SMS verification is disabled"
            };
        }

        if (!sent)
        {
            return new ForgetPasswordResponseDto
            {
                Status = 3,
                Success = false,
                Message = "Failed to send verification code"
            };
        }

        // Saved only after a successful send, so a failed attempt keeps any earlier code valid.
        client.VerificationCode = code;
        await _context.SaveChangesAsync();

        return new ForgetPasswordResponseDto
        {
            Status = 0,
            Success = true,
            Message = "Verification code sent successfully"
        };
    }

    /// <summary>
    /// The reset only goes through when identifier and code match the same client row. The code is
    /// then cleared so it works once.
    /// </summary>
    public async Task<ResetPasswordResponseDto> ResetPassword(string identifier, string newPassword, string verificationCode)
    {
        if (IsPhone(identifier))
            identifier = NormalizePhone(identifier);

        var client = await _context.Clients.FirstOrDefaultAsync(c => (c.Email == identifier || c.PhoneNumber == identifier) && c.VerificationCode == verificationCode);

        if (client == null)
        {
            return new ResetPasswordResponseDto
            {
                Success = false,
                Message = "Invalid verification code"
            };
        }

        client.Password = newPassword;
        client.VerificationCode = null;
        await _context.SaveChangesAsync();

        var clientInfo = await _context.ClientInfos.FirstOrDefaultAsync(c => c.ClientId == client.ClientId);

        return new ResetPasswordResponseDto
        {
            Success = true,
            Message = "Password reset successfully",
            ClientInfo = clientInfo
        };
    }

}
