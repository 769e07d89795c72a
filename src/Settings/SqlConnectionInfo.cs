/*
 * Holds the parts of a SQL connection as plain strings: server, database, user and password.
 */
namespace api.Settings
{
    public class SqlConnectionInfo
    {
        public string DataSource { get; set; }
        public string Database { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
    }
}
