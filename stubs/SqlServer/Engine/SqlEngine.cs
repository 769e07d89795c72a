// The engine of the SQL Server stand-in: one SQLite file per database in the data directory
// ("<Name>.sqlite", created with its T-SQL scripts on first use), the server's own catalog
// (linked servers, SQL Agent jobs) in "master.sqlite" (reached as master and msdb), the
// catalog cache, the write gate that serialises writers, the log, and the job agent.
using System.Collections.Concurrent;
using Microsoft.Data.Sqlite;

namespace Stubs.SqlServer.Engine;

public sealed class SqlEngine : ISqlEngine
{
    /// <summary>SQLite schema name of the server catalog (master and msdb).</summary>
    public const string Master = "master";

    readonly SqlServerOptions _options;
    readonly object _createLock = new();
    readonly ConcurrentDictionary<string, DbCatalog> _catalogs = new(StringComparer.OrdinalIgnoreCase);
    readonly SemaphoreSlim _writeGate = new(1, 1);
    readonly JobAgent _agent;
    int _sessions;

    public SqlEngine(SqlServerOptions options)
    {
        if (string.IsNullOrEmpty(options.DataDirectory)) throw new ArgumentException("SqlServerOptions.DataDirectory is required.");
        _options = options;
        Directory.CreateDirectory(options.DataDirectory);
        if (options.Fresh)
            foreach (var file in Directory.EnumerateFiles(options.DataDirectory)
                         .Where(f => f.EndsWith(".sqlite") || f.EndsWith(".sqlite-wal") || f.EndsWith(".sqlite-shm")))
                File.Delete(file);
        EnsureDatabase(Master);
        _agent = new JobAgent(this);
    }

    public ISqlSession OpenSession(string database, string user) => NewSession(database, user);

    internal SqlSession NewSession(string database, string user, bool quiet = false) =>
        new(this, Interlocked.Increment(ref _sessions), EnsureDatabase(database), user) { Quiet = quiet };

    // ---------------------------------------------------------------- database files

    internal static string Key(string database) =>
        database.Equals("msdb", StringComparison.OrdinalIgnoreCase) ? Master : database.ToLowerInvariant();

    readonly ConcurrentDictionary<string, string> _files = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Databases whose creation (scripts included) is complete.</summary>
    readonly ConcurrentDictionary<string, bool> _ready = new(StringComparer.OrdinalIgnoreCase);

    string? ExistingFile(string key)
    {
        if (_files.TryGetValue(key, out var known)) return known;
        var file = Directory.EnumerateFiles(_options.DataDirectory, "*.sqlite")
            .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(key, StringComparison.OrdinalIgnoreCase));
        if (file != null) _files[key] = file;
        return file;
    }

    internal string PathOf(string key) => ExistingFile(key) ?? throw new SqlError(911, $"Database '{key}' does not exist. Make sure that the name is entered correctly.");

    /// <summary>The database's name as it was created.</summary>
    internal string DisplayName(string key) => ExistingFile(key) is { } f ? Path.GetFileNameWithoutExtension(f) : key;

    /// <summary>The key of a database, creating it (and running its scripts) when new.</summary>
    internal string EnsureDatabase(string database)
    {
        if (database.Length == 0 || database.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || database.StartsWith('.'))
            throw new SqlError(911, $"Database '{database}' does not exist. Make sure that the name is entered correctly.");
        var key = Key(database);
        if (_ready.ContainsKey(key)) return key;
        lock (_createLock)
        {
            if (ExistingFile(key) == null) Create(key, key == Master ? Master : database);
            _ready[key] = true;
        }
        return key;
    }

    void Create(string key, string name)
    {
        var path = Path.Combine(_options.DataDirectory, name + ".sqlite");
        using (var conn = new SqliteConnection($"Data Source={path};Pooling=False"))
        {
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "PRAGMA journal_mode = WAL;" + string.Format(DbCatalog.MetadataDdl, "main");
            cmd.ExecuteNonQuery();
        }
        Log(null, $"-- created database {name} ({path})");
        try
        {
            using var session = new SqlSession(this, 0, key, "sa");
            if (key == Master)
                Run(session, "server catalog", SystemProcedures.CatalogScript.Replace("{server}", Environment.MachineName.ToUpperInvariant()));
            foreach (var file in _options.DatabaseScripts.GetValueOrDefault(name) ?? [])
                Run(session, file, File.ReadAllText(file));
        }
        catch
        {
            _catalogs.TryRemove(key, out _);
            _files.TryRemove(key, out _);
            foreach (var suffix in new[] { "", "-wal", "-shm" }) File.Delete(path + suffix);
            throw;
        }

        static void Run(SqlSession session, string source, string script)
        {
            if (session.ExecuteBatch(script).OfType<ErrorResult>().FirstOrDefault() is { } e)
                throw new InvalidOperationException($"SQL Server stand-in: script {source} failed for database {session.Database}: error {e.Number}: {e.Message}");
        }
    }

    // ---------------------------------------------------------------- catalogs, writes, log

    internal DbCatalog Catalog(string key, SqliteConnection conn) =>
        _catalogs.GetOrAdd(key, k => DbCatalog.Load(conn, k, DisplayName(k)));

    internal void Invalidate(string key) => _catalogs.TryRemove(key, out _);

    internal void InvalidateAll() => _catalogs.Clear();

    /// <summary>Taken by a session for each writing statement outside a transaction, and for
    /// the whole of a transaction: one writer at a time, so SQLite never reports busy.</summary>
    internal void EnterWrite()
    {
        if (!_writeGate.Wait(TimeSpan.FromSeconds(30))) throw new SqlError(1222, "Lock request time out period exceeded.");
    }

    internal void ExitWrite() => _writeGate.Release();

    internal void Log(SqlSession? session, string text)
    {
        var log = _options.Log;
        if (log == null || session?.Quiet == true) return;
        var who = session == null ? "engine" : $"{session.Database}#{session.Id}";
        lock (log)
        {
            log.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{who}] {text}");
            log.Flush();
        }
    }

    public void Dispose()
    {
        _agent.Dispose();
    }
}
