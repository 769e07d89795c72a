/*
 * Reads, creates and drops a database sync job through the context, using the connection details
 * held by ConnectionInfoManager. The "Outer" connection gives the remote database and server, and
 * "Default" gives the database that hosts the job. When AreSameServer is true the remote server is
 * passed as null, so the context methods get no server name. Create returns a readable summary,
 * and Drop returns a fixed message.
 */
using api.Data;
using api.Interfaces;
using api.Models;
using Microsoft.AspNetCore.Authorization;

namespace api.Repositories
{
    public class SqlJobRepository : ISqlJobRepository
    {
        private readonly AppDbContext _context;
        private readonly ConnectionInfoManager _connectionInfoManager;
        public SqlJobRepository(AppDbContext context, ConnectionInfoManager connectionInfoManager)
        {
            _context = context;
            _connectionInfoManager = connectionInfoManager;
        }
        public async Task<SqlJob> GetSqlJobAsync()
        {
            string? databaseName = _connectionInfoManager.Outer.Database;
            string? remoteServer = _connectionInfoManager.Outer.DataSource;

            // The job is looked up by the Outer database name, plus the server only when the two
            // connections are on different servers.
            return await _context.GetSqlJobAsync(databaseName, _connectionInfoManager.AreSameServer() ? null : remoteServer);
        }

        public async Task<string> CreateSyncJobAsync(int intervalSeconds)
        {
            string? databaseName = _connectionInfoManager.Default.Database;
            string? remoteServer = _connectionInfoManager.Outer.DataSource;
            string? remoteDatabase = _connectionInfoManager.Outer.Database;

            // Here the hosting database comes from Default, while Get and Drop pass the Outer
            // database. intervalSeconds is passed on without any checks.
            await _context.CreateSyncJobAsync(handlerDatabase: databaseName, remoteServer: _connectionInfoManager.AreSameServer() ? null : remoteServer, remoteDatabase: _connectionInfoManager.Outer.Database, intervalSeconds: intervalSeconds);

            // The message names the remote server only when it differs from the main one.
            string serverDescription = _connectionInfoManager.AreSameServer() ? "the main server" : $"server '{remoteServer}'";
            return $"Synchronization job created for database '{remoteDatabase}' on {serverDescription} every {intervalSeconds} seconds.";
        }


        public async Task<string> DropSyncJobAsync()
        {

            string? databaseName = _connectionInfoManager.Outer.Database;
            string? remoteServer = _connectionInfoManager.Outer.DataSource;

            // Uses the same arguments as GetSqlJobAsync, so it targets the job that method finds.
            await _context.DropSyncJobAsync(databaseName, _connectionInfoManager.AreSameServer() ? null : remoteServer);
            return ("Synchronization job Dropped");
        }
    }
}
