namespace api.Settings
{
    /// <summary>
    /// Defaults leave cross-origin requests closed unless origins are listed or AllowAnyOrigin is
    /// set.
    /// </summary>
    public class CorsSettings
    {
        // The default policy name to apply
        public string PolicyName { get; set; } = "DefaultCors";

        // Whether to allow all origins
        public bool AllowAnyOrigin { get; set; } = false;

        // Specific allowed origins when AllowAnyOrigin is false
        public string[] AllowedOrigins { get; set; } = Array.Empty<string>();

        // Whether to allow any headers
        public bool AllowAnyHeader { get; set; } = true;

        // Whether to allow any HTTP methods (GET, POST, etc.)
        public bool AllowAnyMethod { get; set; } = true;

        // Allow sending credentials like cookies and auth headers
        public bool AllowCredentials { get; set; } = false;
    }
}
