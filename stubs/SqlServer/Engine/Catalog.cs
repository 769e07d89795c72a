// Part of the SQL Server stand-in (stubs/SqlServer), its engine:
// What the engine knows of one database beyond what SQLite keeps: the declared T-SQL type of
// every column (SQLite only has storage classes), which column is the identity, and the T-SQL
// text of views and scalar functions (inlined where they are used). Kept in two tables inside
// each database file and cached by the engine until the next DDL.
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Stubs.SqlServer.Engine;

public sealed record ColumnInfo(string Name, SqlType Type, bool IsIdentity, bool IsRowVersion);

public sealed class TableInfo(string name, List<ColumnInfo> columns)
{
    public string Name { get; } = name;
    public List<ColumnInfo> Columns { get; } = columns;
    public ColumnInfo? Find(string column) =>
        Columns.FirstOrDefault(c => c.Name.Equals(column, StringComparison.OrdinalIgnoreCase));
}

/// <summary>A view ("V") or scalar function ("FN"): its CREATE text, parsed on first use.</summary>
public sealed class ModuleInfo(string name, string kind, string definition)
{
    public string Name { get; } = name;
    public string Kind { get; } = kind;
    public string Definition { get; } = definition;
    TSqlStatement? _statement;
    public TSqlStatement Statement => _statement ??= Sql.ParseOne(Definition);
}

public sealed class DbCatalog
{
    /// <summary>The SQLite schema name the database is attached under (its lower-case name).</summary>
    public required string Key { get; init; }
    public required string Name { get; init; }
    public Dictionary<string, TableInfo> Tables { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, ModuleInfo> Modules { get; } = new(StringComparer.OrdinalIgnoreCase);

    public const string MetadataDdl = """
        CREATE TABLE IF NOT EXISTS {0}.__tsql_columns (table_name TEXT NOT NULL COLLATE NOCASE, ordinal INT NOT NULL,
            column_name TEXT NOT NULL, data_type TEXT NOT NULL, is_identity INT NOT NULL, is_rowversion INT NOT NULL,
            PRIMARY KEY (table_name, ordinal));
        CREATE TABLE IF NOT EXISTS {0}.__tsql_modules (name TEXT NOT NULL PRIMARY KEY COLLATE NOCASE, kind TEXT NOT NULL,
            definition TEXT NOT NULL);
        """;

    public static DbCatalog Load(SqliteConnection conn, string key, string name)
    {
        var cat = new DbCatalog { Key = key, Name = name };
        using (var cmd = conn.CreateCommand())
        {
            cmd.CommandText = $"SELECT table_name, column_name, data_type, is_identity, is_rowversion FROM {Sql.Q(key)}.__tsql_columns ORDER BY table_name, ordinal";
            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                var table = r.GetString(0);
                if (!cat.Tables.TryGetValue(table, out var t)) cat.Tables[table] = t = new TableInfo(table, []);
                t.Columns.Add(new ColumnInfo(r.GetString(1), SqlType.Parse(r.GetString(2)), r.GetInt64(3) != 0, r.GetInt64(4) != 0));
            }
        }
        using (var cmd = conn.CreateCommand())
        {
            cmd.CommandText = $"SELECT name, kind, definition FROM {Sql.Q(key)}.__tsql_modules";
            using var r = cmd.ExecuteReader();
            while (r.Read()) cat.Modules[r.GetString(0)] = new ModuleInfo(r.GetString(0), r.GetString(1), r.GetString(2));
        }
        return cat;
    }
}

/// <summary>Parsing and quoting helpers.</summary>
public static class Sql
{
    public static string Q(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";
    public static string Str(string text) => "'" + text.Replace("'", "''") + "'";

    public static TSqlScript Parse(string sql)
    {
        var fragment = new TSql160Parser(initialQuotedIdentifiers: true).Parse(new StringReader(sql), out var errors);
        if (errors.Count > 0)
        {
            var e = errors[0];
            throw new SqlError(102, $"{e.Message} (line {e.Line}, column {e.Column})");
        }
        return (TSqlScript)fragment;
    }

    public static TSqlStatement ParseOne(string sql) => Parse(sql).Batches.SelectMany(b => b.Statements).Single();

    /// <summary>The T-SQL text of a fragment as written.</summary>
    public static string Text(TSqlFragment f) =>
        string.Concat(Enumerable.Range(f.FirstTokenIndex, f.LastTokenIndex - f.FirstTokenIndex + 1).Select(i => f.ScriptTokenStream[i].Text));

    public static string Name(SchemaObjectName n) => string.Join(".", n.Identifiers.Select(i => i.Value));
}
