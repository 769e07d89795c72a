/*
 * Resolves the current request's caller into a UserContextModel. An already authenticated
 * principal is used first. Otherwise, a Bearer header triggers an explicit run of the "Customer"
 * authentication scheme. Anything else gives an unauthenticated model. Nothing is cached, so every
 * read of Current repeats this work.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using api.Dtos;
using api.Services;
using Microsoft.AspNetCore.Authentication;

public class UserContext : IUserContext
{
    private readonly IHttpContextAccessor _contextAccessor;

    public UserContext(IHttpContextAccessor contextAccessor)
    {
        _contextAccessor = contextAccessor;
    }

    public UserContextModel Current
    {
        get
        {
            var http = _contextAccessor.HttpContext;

            if (http?.User != null && http.User.Identity?.IsAuthenticated == true)
            {
                return BuildFromClaims(http.User.Claims);
            }

            var token = GetTokenFromHeader(http);

            if (token != null && http != null)
            {
                // This blocks on the async authentication call. The token's value is used only to
                // decide whether to try the scheme.
                var result = http.AuthenticateAsync("Customer").GetAwaiter().GetResult();
                if (result.Succeeded && result.Principal != null)
                {
                    return BuildFromClaims(result.Principal.Claims);
                }
            }

            return new UserContextModel { IsAuthenticated = false };
        }
    }

    private static string? GetTokenFromHeader(HttpContext? http)
    {
        // If there is no HttpContext, header is null. A missing header gives an empty string, and
        // both return null below.
        var header = http?.Request.Headers["Authorization"].ToString();

        if (string.IsNullOrWhiteSpace(header))
            return null;

        if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            // 7 is the length of "Bearer ". The prefix match ignores case, so "bearer abc" yields
            // "abc".
            return header.Substring(7);
        }

        return null;
    }

    private UserContextModel BuildFromClaims(IEnumerable<Claim> claims)
    {
        var role = claims.FirstOrDefault(c => c.Type == ClaimTypes.Role)?.Value;

        var ctx = new UserContextModel
        {
            Role = role
        };

        // A principal with no role claim comes back with only a null Role, and IsAuthenticated is
        // not set to true.
        if (role is null)
            return ctx;

        ctx.IsAuthenticated = true;

        switch (role)
        {
            case "Guest":
                ctx.SessionId = claims.FirstOrDefault(c => c.Type == ClaimTypes.NameIdentifier)?.Value;
                break;

            case "Customer":
                // A non-numeric NameIdentifier gives a null ClientId instead of an error, and
                // PriceId is handled the same way.
                ctx.ClientId = int.TryParse(claims.FirstOrDefault(c => c.Type == ClaimTypes.NameIdentifier)?.Value, out var cid)
                               ? cid : null;
                ctx.Name = claims.FirstOrDefault(c => c.Type == ClaimTypes.Name)?.Value;
                ctx.PriceId = int.TryParse(claims.FirstOrDefault(c => c.Type == "PriceId")?.Value, out var cpid)
                               ? cpid : null;
                break;

            // Admin and unrecognized roles carry only the Role and the authenticated flag.
            case "Admin":
                break;

            default:
                break;
        }

        return ctx;
    }
}
