/*
 * Splits a SQL Server connection string into server, database, user and password using
 * SqlConnectionStringBuilder.
 */
using Microsoft.Data.SqlClient;

namespace api.Helpers
{
    public class SqlConnectionParser
    {
        public static Settings.SqlConnectionInfo Parse(string connectionString)
        {
            // The builder rejects a malformed connection string with an exception before any field
            // is read.
            var builder = new SqlConnectionStringBuilder(connectionString);

            return new Settings.SqlConnectionInfo
            {
                DataSource = builder.DataSource,
                Database = builder.InitialCatalog,
                UserID = builder.UserID,
                Password = builder.Password
            };
        }
    }
}
