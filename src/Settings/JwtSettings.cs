/*
 * Configuration shape for tokens: one key, issuer, audience and lifetime per token kind, bound
 * from the Jwt section; Program builds its Customer and Admin schemes from it.
 */
namespace api.Settings
{
    public class JwtSchemeSettings
    {
        public string Key { get; set; } = string.Empty;
        public string Issuer { get; set; } = string.Empty;
        public string Audience { get; set; } = string.Empty;
        public int ExpiresInMinutes { get; set; }
    }

    public class JwtSettings
    {
        public JwtSchemeSettings Customer { get; set; } = new();
        public JwtSchemeSettings Guest { get; set; } = new();
        public JwtSchemeSettings Admin { get; set; } = new();
    }
}
