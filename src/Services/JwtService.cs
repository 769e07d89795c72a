/*
 * Issues signed JWT access tokens for three roles (customers, guests and the admin), each built
 * from its own section of the bound JwtSettings. Every method follows the same steps: take the
 * section's key text as ASCII bytes, sign with HMAC-SHA256, attach role-specific claims, and set
 * issuer, audience and an expiry of now plus the section's minutes. Each then serializes the token
 * to its compact string form.
 */
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using api.Models;
using api.Settings;
using Microsoft.Extensions.Options;

namespace api.Services
{
    public class JwtService
    {
        /// <summary>
        /// Read once from IOptions in the constructor, so this instance keeps the settings values
        /// it was given at construction.
        /// </summary>
        private readonly JwtSettings _jwtSettings;

        public JwtService(IOptions<JwtSettings> jwtSettings)
        {
            _jwtSettings = jwtSettings.Value;
        }

        public string GenerateCustomerToken(ClientInfo client)
        {
            var settings = _jwtSettings.Customer;
            // The signing key is the ASCII bytes of the configured text, so anything validating
            // these tokens must derive the key from the same bytes, issuer and audience of the
            // Customer section.
            var key = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(settings.Key));
            var credentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

            var claims = new[]
            {
                new Claim(ClaimTypes.NameIdentifier, client.ClientId.ToString()),
                new Claim(ClaimTypes.Name, client.Name),
                new Claim("PriceId", client.PriceId.ToString()),
                new Claim(ClaimTypes.Role, "Customer")
            };

            var token = new JwtSecurityToken(
                issuer: settings.Issuer,
                audience: settings.Audience,
                claims: claims,
                expires: DateTime.UtcNow.AddMinutes(settings.ExpiresInMinutes),
                signingCredentials: credentials
            );

            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        /// <summary>
        /// Guest tokens carry only the caller-supplied session id as subject plus the Guest role,
        /// with no name or price claims.
        /// </summary>
        public string GenerateGuestToken(string sessionId)
        {
            var settings = _jwtSettings.Guest;
            var key = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(settings.Key));
            var credentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

            var claims = new[]
            {
                new Claim(ClaimTypes.NameIdentifier, sessionId),
                new Claim(ClaimTypes.Role, "Guest")
            };

            var token = new JwtSecurityToken(
                issuer: settings.Issuer,
                audience: settings.Audience,
                claims: claims,
                expires: DateTime.UtcNow.AddMinutes(settings.ExpiresInMinutes),
                signingCredentials: credentials
            );

            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        /// <summary>
        /// Takes no input, so every admin token has the same fixed subject "admin" and differs from
        /// others only in its expiry.
        /// </summary>
        public string GenerateAdminToken()
        {
            var settings = _jwtSettings.Admin;
            var key = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(settings.Key));
            var credentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

            var claims = new[]
            {
                new Claim(ClaimTypes.NameIdentifier, "admin"),
                new Claim(ClaimTypes.Role, "Admin")
            };

            var token = new JwtSecurityToken(
                issuer: settings.Issuer,
                audience: settings.Audience,
                claims: claims,
                expires: DateTime.UtcNow.AddMinutes(settings.ExpiresInMinutes),
                signingCredentials: credentials
            );

            return new JwtSecurityTokenHandler().WriteToken(token);
        }
    }
}
