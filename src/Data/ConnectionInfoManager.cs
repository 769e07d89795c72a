/*
 * Reads the DefaultConnection and OuterConnection strings from configuration, rejects blank ones,
 * parses each into a read-only SqlConnectionInfo, and can compare their data sources.
 */
using api.Models;
using api.Settings;
using api.Helpers;

namespace api.Data
{
    public class ConnectionInfoManager
    {
        public SqlConnectionInfo Default { get; }
        public SqlConnectionInfo Outer { get; }

        public ConnectionInfoManager(IConfiguration configuration)
        {
            string? defaultConnection = configuration.GetConnectionString("DefaultConnection");
            string? outerConnection = configuration.GetConnectionString("OuterConnection");

            if (string.IsNullOrWhiteSpace(defaultConnection))
                throw new ArgumentException("DefaultConnection string is missing or empty.");

            if (string.IsNullOrWhiteSpace(outerConnection))
                throw new ArgumentException("OuterConnection string is missing or empty.");
            // Blank checks run first, so a missing string raises ArgumentException; only parse
            // failures are wrapped, with the original kept as the inner exception.
            try
            {
                Default = SqlConnectionParser.Parse(defaultConnection);
                Outer = SqlConnectionParser.Parse(outerConnection);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to parse connection strings.", ex);
            }
        }
        /// <summary>
        /// Trims and lowercases both data sources before comparing, so " SQL01 " matches "sql01";
        /// two null sources also count as equal.
        /// </summary>
        public bool AreSameServer()
        {
            return Default.DataSource?.Trim().ToLower() == Outer.DataSource?.Trim().ToLower();
        }
    }
}
