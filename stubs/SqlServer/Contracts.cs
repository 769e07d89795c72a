// Stand-in for SQL Server: the seam between the TDS front end (Tds/) and the engine (Engine/)
// that keeps each database in SQLite.
namespace Stubs.SqlServer;

/// <summary>The SQL Server types a column or parameter is sent as.</summary>
public enum SqlKind
{
    Bit, TinyInt, SmallInt, Int, BigInt, Decimal, Float, Real,
    NVarChar, VarBinary, DateTime2, DateTime, Date, UniqueIdentifier
}

/// <summary>A result column: name (may be empty) and type; Precision/Scale for Decimal.</summary>
public sealed record SqlColumn(string Name, SqlKind Kind, byte Precision = 0, byte Scale = 0);

/// <summary>An sp_executesql parameter; Name keeps its '@'. Value is null or the CLR value
/// (bool, byte, short, int, long, decimal, double, float, string, byte[], DateTime, Guid).</summary>
public sealed record SqlParam(string Name, SqlKind Kind, object? Value, bool IsOutput = false, byte Precision = 0, byte Scale = 0);

public enum StatementKind { Select, Insert, Update, Delete, Other }

public abstract record SqlResult;
/// <summary>A result set; row values are CLR values matching the column kinds, or null.</summary>
public sealed record RowSet(IReadOnlyList<SqlColumn> Columns, IReadOnlyList<object?[]> Rows) : SqlResult;
/// <summary>The end of a statement without a result set (or after one): rows affected.</summary>
public sealed record RowCount(long Count, StatementKind Kind) : SqlResult;
/// <summary>The value of an OUTPUT parameter of an RPC.</summary>
public sealed record OutputValue(string Name, SqlKind Kind, object? Value) : SqlResult;
/// <summary>A SQL error; Class 16 leaves the connection usable.</summary>
public sealed record ErrorResult(int Number, byte Class, string Message) : SqlResult;
/// <summary>The session's current database changed (USE).</summary>
public sealed record DatabaseChanged(string NewDatabase, string OldDatabase) : SqlResult;

/// <summary>One client connection's state.</summary>
public interface ISqlSession : IDisposable
{
    string Database { get; }
    /// <summary>Runs a SQL batch (no parameters).</summary>
    IReadOnlyList<SqlResult> ExecuteBatch(string sql);
    /// <summary>Runs sp_executesql: the statement with its declared parameters.</summary>
    IReadOnlyList<SqlResult> ExecuteRpc(string sql, IReadOnlyList<SqlParam> parameters);
    void BeginTransaction();
    void Commit();
    void Rollback();
    bool InTransaction { get; }
    /// <summary>RESETCONNECTION: back to the login database, no open transaction.</summary>
    void Reset();
}

public interface ISqlEngine : IDisposable
{
    /// <summary>Opens a session on a database (created, with its schema scripts run, when new).</summary>
    ISqlSession OpenSession(string database, string user);
}

/// <summary>How the stand-in is started (by its Program or in-process by the tests).</summary>
public sealed class SqlServerOptions
{
    /// <summary>TCP port on 127.0.0.1; 0 takes a free one.</summary>
    public int Port { get; set; }
    /// <summary>Folder holding one SQLite file per database plus the server's own catalog.</summary>
    public string DataDirectory { get; set; } = "";
    /// <summary>Delete existing database files at start.</summary>
    public bool Fresh { get; set; }
    /// <summary>T-SQL script files run in order when a database of that name is created.</summary>
    public Dictionary<string, List<string>> DatabaseScripts { get; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Where each received statement and what was run are logged; null = nowhere.</summary>
    public TextWriter? Log { get; set; }
}
