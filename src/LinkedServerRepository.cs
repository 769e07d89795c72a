/*
 * Manages a SQL Server linked server and a synchronization job that tie the main database to an
 * outer one. Server names, database names and credentials come from ConnectionInfoManager, and the
 * actual work is handed to AppDbContext methods. Each operation returns a readable status message.
 * When ConnectionInfoManager reports that both connections are on the same server, creating a
 * linked server is refused, and the job methods pass a null linked server instead.
 */
using api.Data;
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

public class LinkedServerRepository : ILinkedServerRepository
{
    private readonly AppDbContext _context;
    private readonly ConnectionInfoManager _connectionInfoManager;

    public LinkedServerRepository(AppDbContext context, ConnectionInfoManager connectionInfoManager)
    {
        _context = context;
        _connectionInfoManager = connectionInfoManager;
    }

    public async Task<LinkedServer> GetLinkedServerAsync()
    {
        var outerServer=_connectionInfoManager.Outer.DataSource;
        return await _context
        .GetLinkedServerAsync(outerServer);
    }


    public async Task<string> CreateLinkedServerAsync()
    {
        var outerConnectionInfo = _connectionInfoManager.Outer;

        // This check runs before any database call, so a same-server configuration throws without
        // touching AppDbContext.
        if (_connectionInfoManager.AreSameServer())
        {
            throw new InvalidOperationException(
                $"Cannot create linked server: Main Server and Outer Server have the same Data Source : ({outerConnectionInfo.DataSource}).");
        }

        await _context.CreateLinkedServerAsync(
            outerConnectionInfo.DataSource,
            outerConnectionInfo.UserID,
            outerConnectionInfo.Password,
            null
        );

        return $"Linked server created for {outerConnectionInfo.DataSource}.";
    }


    public async Task<string> DropLinkedServerAsync()
    {
        var outerDataSource = _connectionInfoManager.Outer.DataSource;

        await _context.DropLinkedServerAsync(outerDataSource);
        return $"Linked server for {outerDataSource} dropped.";
    }
    public async Task<string> CreateSyncJobAsync(int intervalSeconds)
    {
        var mainDb =_connectionInfoManager.Default.Database;
        var remoteServer = _connectionInfoManager.Outer.DataSource;
        var remoteDatabase = _connectionInfoManager.Outer.Database;
        // Example: outer server SRV2, database Shop and interval 60 give linked server SRV2 and
        // the message "...database 'Shop' on server 'SRV2' every 60 seconds". On the same server,
        // the linked server is null and the scope reads "the main server".
        var linkedServer = _connectionInfoManager.AreSameServer()
            ? null              // no linked server if same server
            : remoteServer;
        await _context.CreateSyncJobAsync(mainDb, linkedServer,_connectionInfoManager.Outer.Database,intervalSeconds);

        var scope = _connectionInfoManager.AreSameServer()
            ? "the main server"
            : $"server '{remoteServer}'";

        return $"Synchronization job created for database '{remoteDatabase}' on {scope} every {intervalSeconds} seconds.";
    }

    public async Task<string> DropSyncJobAsync()
    {
        var remoteServer = _connectionInfoManager.Outer.DataSource;
        var remoteDatabase = _connectionInfoManager.Outer.Database;
        // Uses the same choice of null or outer server as CreateSyncJobAsync and is keyed by the
        // outer database name.
        await _context.DropSyncJobAsync(remoteDatabase,_connectionInfoManager.AreSameServer()? null: remoteServer);
        
        return "Synchronization job Dropped";
    }

}
