// Part of the SQL Server stand-in (stubs/SqlServer), its engine:
// One client connection: a SQLite connection on which each database it uses is ATTACHed under
// its (lower-case) name, the current database, variables of the running batch, SET NOCOUNT,
// and the transaction count. Runs batches statement by statement: control flow, SET, USE, DECLARE and
// EXEC here; everything else translated (Translator) and executed.
using System.Globalization;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Stubs.SqlServer.Engine;

/// <summary>A variable of the running batch (RPC parameters included).</summary>
public sealed class Variable(SqlType? type, object? value)
{
    public SqlType? Type { get; } = type;
    public object? Value { get; set; } = value;
}

public sealed class SqlSession : ISqlSession
{
    readonly SqlEngine _engine;
    readonly SqliteConnection _conn;
    readonly string _loginKey;
    readonly HashSet<string> _attached = new(StringComparer.OrdinalIgnoreCase);
    readonly object _lock = new();
    Dictionary<string, Variable> _vars = new(StringComparer.OrdinalIgnoreCase);
    string? _identityInsert;
    int _statementDepth;
    bool _schemaChangedInTransaction;
    bool _noCount;

    public int Id { get; }
    public string User { get; }
    /// <summary>SQLite schema name of the current database.</summary>
    public string CurrentKey { get; private set; }
    public string Database => _engine.DisplayName(CurrentKey);
    public int TranCount { get; private set; }
    public long LastRowCount { get; private set; }
    public bool InTransaction => TranCount > 0;
    /// <summary>Not logged (the job agent's own polling of msdb).</summary>
    internal bool Quiet { get; init; }

    internal SqlSession(SqlEngine engine, int id, string databaseKey, string user)
    {
        (_engine, Id, User, _loginKey, CurrentKey) = (engine, id, user, databaseKey, databaseKey);
        _conn = new SqliteConnection("Data Source=:memory:;Pooling=False;Default Timeout=30");
        _conn.Open();
        Exec("PRAGMA foreign_keys = ON; PRAGMA busy_timeout = 30000;");
        _conn.CreateFunction("tsql_datetime", (object? v, long dateOnly) =>
        {
            if (v is null or DBNull) return null;
            var dt = SqlType.ParseDate(v) ?? throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
            return (dateOnly != 0 ? dt.Date : dt).ToString(SqlType.DateFormat, CultureInfo.InvariantCulture);
        }, isDeterministic: true);
        _conn.CreateFunction("tsql_guid", (object? v) => v is null or DBNull ? null
            : v is byte[] { Length: 16 } b ? new Guid(b).ToString("D")
            : Guid.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), out var g) ? g.ToString("D")
            : throw new SqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier."), isDeterministic: true);
        _conn.CreateFunction("tsql_now", (long utc) => (utc != 0 ? DateTime.UtcNow : DateTime.Now).ToString(SqlType.DateFormat, CultureInfo.InvariantCulture));
        _conn.CreateFunction("tsql_newid", () => Guid.NewGuid().ToString("D"));
        Attach(SqlEngine.Master);
        Attach(databaseKey);
    }

    // ---------------------------------------------------------------- names and catalogs

    void Attach(string key)
    {
        if (_attached.Contains(key)) return;
        using var cmd = _conn.CreateCommand();
        cmd.CommandText = $"ATTACH DATABASE @path AS {Sql.Q(key)}";
        cmd.Parameters.AddWithValue("@path", _engine.PathOf(key));
        cmd.ExecuteNonQuery();
        _attached.Add(key);
    }

    /// <summary>The database key a name's server/database/schema parts point at, or null for
    /// the current database. A server part must be a linked server in sys.servers.</summary>
    public string? ResolveDatabase(string? server, string? database, string? schema)
    {
        if (server != null)
        {
            if (!LinkedServerExists(server))
                throw new SqlError(7202, $"Could not find server '{server}' in sys.servers. Verify that the correct server name was specified. If necessary, execute the stored procedure sp_addlinkedserver to add the server to sys.servers.");
            if (database == null) throw new SqlError(117, "The object name contains more than the maximum number of prefixes.");
        }
        // A server part only has to be listed. The name then resolves to a database of this same
        // engine, whereas SQL Server would send the request to the linked server.
        if (database != null) return Open(database);
        return schema != null && schema.Equals("sys", StringComparison.OrdinalIgnoreCase) ? SqlEngine.Master : null;
    }

    /// <summary>The key of a database, ATTACHed to this session (created first if new). SQLite
    /// cannot attach inside a transaction: each batch attaches the databases it names before
    /// it runs (see Execute), so only a new name inside an open transaction fails here.</summary>
    string Open(string database)
    {
        var key = SqlEngine.Key(database);
        if (_attached.Contains(key)) return key;
        if (TranCount > 0 || _statementDepth > 0)
            throw new SqlError(40000, $"The SQL Server stand-in cannot open database '{database}' inside a transaction; use it before the transaction begins.");
        key = _engine.EnsureDatabase(database);
        Attach(key);
        return key;
    }

    bool LinkedServerExists(string name)
    {
        using var cmd = _conn.CreateCommand();
        cmd.CommandText = $"SELECT COUNT(*) FROM {Sql.Q(SqlEngine.Master)}.servers WHERE name = @n COLLATE NOCASE AND (is_linked = 1 OR server_id = 0)";
        cmd.Parameters.AddWithValue("@n", name);
        return (long)cmd.ExecuteScalar()! > 0;
    }

    public DbCatalog Catalog(string key)
    {
        Attach(key);
        return _engine.Catalog(key, _conn);
    }

    public Variable? Variable(string name) => _vars.GetValueOrDefault(name);

    public bool IdentityInsert(string db, string table) => string.Equals(_identityInsert, db + "." + table, StringComparison.OrdinalIgnoreCase);

    // ---------------------------------------------------------------- requests

    public IReadOnlyList<SqlResult> ExecuteBatch(string sql) => Execute(sql, []);

    public IReadOnlyList<SqlResult> ExecuteRpc(string sql, IReadOnlyList<SqlParam> parameters) => Execute(sql, parameters);

    IReadOnlyList<SqlResult> Execute(string sql, IReadOnlyList<SqlParam> parameters)
    {
        lock (_lock)
        {
            _engine.Log(this, "<< " + sql.Trim() + (parameters.Count == 0 ? ""
                : "\n   " + string.Join(", ", parameters.Select(p => $"{p.Name}={Show(p.Value)}{(p.IsOutput ? " OUTPUT" : "")}"))));
            var saved = _vars;
            _vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in parameters)
                _vars[p.Name] = new Variable(p.Kind == SqlKind.Decimal ? SqlType.Decimal(p.Precision == 0 ? 38 : p.Precision, p.Scale) : new SqlType(p.Kind), p.Value);
            var results = new List<SqlResult>();
            try
            {
                var script = Sql.Parse(sql);
                if (TranCount == 0)
                {
                    var names = new DatabaseNames();
                    script.Accept(names);
                    foreach (var name in names.Names)
                    {
                        try { Open(name); }
                        catch (Exception) { } // reported when the statement naming it runs
                    }
                }
                // Batches split at GO all run in this one request and share the variables in
                // _vars. SQL Server itself rejects GO as a syntax error, because splitting on it
                // is left to client tools, and there each batch starts with no variables.
                foreach (var batch in script.Batches)
                    foreach (var st in batch.Statements) Run(st, results);
            }
            catch (SqlError e)
            {
                // Any error ends the whole request here, so later statements and batches do not
                // run. SQL Server ends only the statement for many errors, such as key violations,
                // and goes on with the batch unless XACT_ABORT is on.
                _engine.Log(this, $"!! {e.Number}: {e.Message}");
                results.Add(e.ToResult());
            }
            catch (ReturnFromBatch) { }
            foreach (var p in parameters.Where(p => p.IsOutput))
                results.Add(new OutputValue(p.Name, p.Kind, _vars[p.Name].Value));
            _vars = saved;
            return results;
        }
    }

    static string Show(object? v) => v switch
    {
        null => "NULL",
        string s => "'" + (s.Length > 200 ? s[..200] + "..." : s) + "'",
        DateTime d => d.ToString(SqlType.DateFormat, CultureInfo.InvariantCulture),
        byte[] b => $"0x{Convert.ToHexString(b.AsSpan(0, Math.Min(b.Length, 32)))}",
        _ => Convert.ToString(v, CultureInfo.InvariantCulture) ?? "",
    };

    sealed class ReturnFromBatch : Exception;

    /// <summary>Runs T-SQL for the engine itself (system procedures, the job agent) with the
    /// given parameters; a SQL error is thrown.</summary>
    internal IReadOnlyList<SqlResult> Internal(string sql, params (string Name, object? Value)[] args)
    {
        var ps = args.Select(a => new SqlParam(a.Name, a.Value switch
        {
            int => SqlKind.Int,
            long => SqlKind.BigInt,
            bool => SqlKind.Bit,
            byte => SqlKind.TinyInt,
            Guid => SqlKind.UniqueIdentifier,
            DateTime => SqlKind.DateTime,
            _ => SqlKind.NVarChar,
        }, a.Value)).ToList();
        var results = Execute(sql, ps);
        if (results.OfType<ErrorResult>().FirstOrDefault() is { } e) throw new SqlError(e.Number, e.Message, e.Class);
        return results;
    }

    internal IReadOnlyList<object?[]> InternalRows(string sql, params (string Name, object? Value)[] args) =>
        Internal(sql, args).OfType<RowSet>().FirstOrDefault()?.Rows ?? [];

    void Run(TSqlStatement st, List<SqlResult> results)
    {
        try
        {
            RunStatement(st, results);
        }
        catch (SqliteException e)
        {
            throw Map(e, null);
        }
        catch (Exception e) when (e is not SqlError and not ReturnFromBatch)
        {
            _engine.Log(this, "!! internal error: " + e);
            throw new SqlError(40000, "The SQL Server stand-in failed: " + e.Message);
        }
    }

    void RunStatement(TSqlStatement st, List<SqlResult> results)
    {
        var other = new RowCount(-1, StatementKind.Other); // a DONE without a count
        switch (st)
        {
            case SetIdentityInsertStatement s:
            {
                var t = new Translator(this);
                var (cat, table, _) = t.Resolve(s.Table);
                if (table == null) throw new SqlError(208, $"Invalid object name '{Sql.Name(s.Table)}'.");
                // Turning IDENTITY_INSERT ON for a second table silently replaces the first one
                // here, where SQL Server raises error 8107 while another table still has it ON.
                // OFF clears it whichever table is named.
                _identityInsert = s.IsOn ? cat.Key + "." + table.Name : null;
                results.Add(other);
                return;
            }
            case PredicateSetStatement ps when ps.Options.HasFlag(SetOptions.NoCount):
                _noCount = ps.IsOn;
                results.Add(other);
                return;
            // SET ROWCOUNT and SET TRANSACTION ISOLATION LEVEL are accepted but have no effect. In
            // SQL Server they cap the rows a statement returns or changes, and change how reads
            // lock.
            case SetOnOffStatement or SetTransactionIsolationLevelStatement or SetCommandStatement or SetRowCountStatement:
                results.Add(other); // SET IMPLICIT_TRANSACTIONS OFF / ANSI_NULLS / ...: nothing to do here
                return;
            case UseStatement u:
            {
                var old = Database;
                CurrentKey = Open(u.DatabaseName.Value);
                results.Add(new DatabaseChanged(Database, old));
                results.Add(other);
                return;
            }
            case DeclareVariableStatement d:
                foreach (var v in d.Declarations)
                {
                    if (_vars.ContainsKey(v.VariableName.Value))
                        throw new SqlError(134, $"The variable name '{v.VariableName.Value}' has already been declared. Variable names must be unique within a query batch or stored procedure.");
                    var type = SqlType.From(v.DataType);
                    _vars[v.VariableName.Value] = new Variable(type, v.Value == null ? null : Evaluate(v.Value, type));
                }
                return;
            case SetVariableStatement sv:
            {
                var v = Variable(sv.Variable.Name) ?? throw new SqlError(137, $"Must declare the scalar variable \"{sv.Variable.Name}\".");
                if (sv.Expression == null || sv.AssignmentKind != AssignmentKind.Equals) throw Translator.Unsupported(sv, "this SET");
                v.Value = Evaluate(sv.Expression, v.Type);
                results.Add(other);
                return;
            }
            case IfStatement i:
                if (Predicate(i.Predicate)) RunStatement(i.ThenStatement, results);
                else if (i.ElseStatement != null) RunStatement(i.ElseStatement, results);
                return;
            case BeginEndBlockStatement b:
                foreach (var s in b.StatementList.Statements) RunStatement(s, results);
                return;
            case BeginTransactionStatement:
                BeginTransaction();
                results.Add(other);
                return;
            case CommitTransactionStatement:
                Commit();
                results.Add(other);
                return;
            case SaveTransactionStatement save when TranCount > 0:
                Exec($"SAVEPOINT {Sql.Q(save.Name.Identifier.Value)}"); // EF: SAVE TRANSACTION [__EFSavePoint]
                results.Add(other);
                return;
            case RollbackTransactionStatement { Name: { } name } when TranCount > 0:
                Exec($"ROLLBACK TO {Sql.Q(name.Identifier.Value)}");
                _engine.InvalidateAll();
                results.Add(other);
                return;
            case RollbackTransactionStatement:
                Rollback();
                results.Add(other);
                return;
            case PrintStatement p:
                // PRINT text only reaches the engine log. SQL Server sends it to the client as an
                // informational message.
                _engine.Log(this, "PRINT " + Evaluate(p.Expression, SqlType.NVarChar));
                return;
            case ReturnStatement:
                // RETURN ends every remaining batch of the request, since all of them run in this
                // one call. In SQL Server it ends only the current batch, and the batches a client
                // sends after it still run.
                throw new ReturnFromBatch();
            case ExecuteStatement e:
                SystemProcedures.Run(this, e, Arguments(e));
                results.Add(other);
                return;
            case SelectStatement { QueryExpression: QuerySpecification qs } sel when qs.SelectElements.Any(x => x is SelectSetVariable):
                AssignFromSelect(sel, qs, results);
                return;
        }
        var tr = new Translator(this);
        var plan = st switch
        {
            SelectStatement s => SelectPlan(tr.Select(s)),
            InsertStatement s => tr.Insert(s),
            UpdateStatement s => tr.Update(s),
            DeleteStatement s => tr.Delete(s),
            MergeStatement s => tr.Merge(s),
            CreateTableStatement s => tr.CreateTable(s),
            CreateIndexStatement s => tr.CreateIndex(s),
            ViewStatementBody or FunctionStatementBody => tr.CreateModule(st),
            _ => throw Translator.Unsupported(st),
        };
        ExecutePlan(plan, tr.Bindings, results);
    }

    static Plan SelectPlan(Query q)
    {
        var plan = new Plan(StatementKind.Select) { Output = q.Columns };
        plan.Steps.Add(q.Sql);
        return plan;
    }

    void ExecutePlan(Plan plan, Dictionary<string, object> bindings, List<SqlResult> results)
    {
        var rows = new List<object?[]>();
        long count = 0;
        try
        {
            InStatement(plan.Kind != StatementKind.Select, () =>
            {
                foreach (var sql in plan.Steps)
                {
                    _engine.Log(this, ">> " + sql);
                    using var cmd = Command(sql, bindings);
                    if (plan.Output == null)
                    {
                        count += Math.Max(cmd.ExecuteNonQuery(), 0);
                        continue;
                    }
                    using var r = cmd.ExecuteReader();
                    var before = rows.Count;
                    while (r.Read())
                        rows.Add(plan.Output.Select((c, i) => c.Type.FromSqlite(r.GetValue(i))).ToArray());
                    r.Close();
                    count += plan.Kind == StatementKind.Select ? rows.Count - before : Math.Max(r.RecordsAffected, rows.Count - before);
                }
            });
        }
        catch (SqliteException e)
        {
            throw Map(e, plan);
        }
        if (plan.ChangesSchema)
        {
            _engine.Invalidate(plan.TargetDb!);
            if (TranCount > 0) _schemaChangedInTransaction = true;
        }
        if (plan.Output != null) results.Add(new RowSet(plan.Output.Select(c => c.Type.Column(c.Name)).ToList(), rows));
        LastRowCount = count;
        results.Add(new RowCount(_noCount || plan.ChangesSchema ? -1 : count, plan.Kind));
    }

    SqliteCommand Command(string sql, Dictionary<string, object> bindings)
    {
        var cmd = _conn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (name, value) in bindings)
            if (sql.Contains(name, StringComparison.Ordinal)) cmd.Parameters.AddWithValue(name, value);
        return cmd;
    }

    void Exec(string sql)
    {
        using var cmd = _conn.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    /// <summary>Runs a statement atomically: inside a transaction under a savepoint, otherwise
    /// in its own transaction holding the engine's write gate.</summary>
    void InStatement(bool writes, Action body)
    {
        if (!writes) { body(); return; }
        if (TranCount > 0 || _statementDepth > 0)
        {
            _statementDepth++;
            Exec("SAVEPOINT stmt");
            try { body(); Exec("RELEASE stmt"); }
            catch { Exec("ROLLBACK TO stmt"); Exec("RELEASE stmt"); throw; }
            finally { _statementDepth--; }
            return;
        }
        _engine.EnterWrite();
        _statementDepth++;
        try
        {
            Exec("BEGIN");
            try { body(); Exec("COMMIT"); }
            catch { try { Exec("ROLLBACK"); } catch (SqliteException) { } throw; }
        }
        finally
        {
            _statementDepth--;
            _engine.ExitWrite();
        }
    }

    /// <summary>A SQLite error as the SQL Server error the client would get.</summary>
    SqlError Map(SqliteException e, Plan? plan)
    {
        var verb = (plan?.Kind ?? StatementKind.Other).ToString().ToUpperInvariant();
        var db = plan?.TargetDb == null ? Database : _engine.DisplayName(plan.TargetDb);
        var detail = e.Message.Contains(": ", StringComparison.Ordinal) ? e.Message[(e.Message.LastIndexOf(": ", StringComparison.Ordinal) + 2)..].TrimEnd('.', '\'') : "";
        var table = detail.Split(',')[0].Split('.')[0].Trim();
        switch (e.SqliteExtendedErrorCode)
        {
            // The constraint name is built as PK_ plus the table, and the schema is always given
            // as dbo, so a key named otherwise or a table in another schema is reported with names
            // SQL Server would not use.
            case 1555: // SQLITE_CONSTRAINT_PRIMARYKEY
                return new SqlError(2627, $"Violation of PRIMARY KEY constraint 'PK_{table}'. Cannot insert duplicate key in object 'dbo.{table}'.");
            case 2067: // SQLITE_CONSTRAINT_UNIQUE
                var index = UniqueIndexFor(plan?.TargetDb, table, detail);
                return index == null
                    ? new SqlError(2627, $"Violation of UNIQUE KEY constraint 'UQ_{table}'. Cannot insert duplicate key in object 'dbo.{table}'.")
                    : new SqlError(2601, $"Cannot insert duplicate key row in object 'dbo.{table}' with unique index '{index}'.");
            case 787: // SQLITE_CONSTRAINT_FOREIGNKEY
                return new SqlError(547, plan?.Kind == StatementKind.Delete
                    ? $"The DELETE statement conflicted with the REFERENCE constraint. The conflict occurred in database '{db}', table 'dbo.{plan.TargetTable}'."
                    : $"The {verb} statement conflicted with the FOREIGN KEY constraint. The conflict occurred in database '{db}', table 'dbo.{plan?.TargetTable}'.");
            case 1299: // SQLITE_CONSTRAINT_NOTNULL
                var column = detail.Contains('.') ? detail[(detail.IndexOf('.') + 1)..] : detail;
                return new SqlError(515, $"Cannot insert the value NULL into column '{column}', table '{db}.dbo.{table}'; column does not allow nulls. {verb} fails.");
        }
        if (e.SqliteErrorCode is 5 or 6) return new SqlError(1222, "Lock request time out period exceeded.");
        var conversion = e.Message.IndexOf("Conversion failed", StringComparison.Ordinal);
        if (conversion >= 0)
            return new SqlError(e.Message.Contains("uniqueidentifier", StringComparison.Ordinal) ? 8169 : 241, e.Message[conversion..]);
        _engine.Log(this, "!! SQLite: " + e.Message);
        return new SqlError(40001, "The SQL Server stand-in's SQLite failed: " + e.Message);
    }

    /// <summary>The name of the CREATE UNIQUE INDEX whose columns are those SQLite reports
    /// ("t.a, t.b"), or null when the violated key is a UNIQUE constraint.</summary>
    string? UniqueIndexFor(string? db, string table, string detail)
    {
        if (db == null) return null;
        var cols = detail.Split(',').Select(c => c.Trim()[(c.Trim().IndexOf('.') + 1)..]).ToList();
        using var cmd = _conn.CreateCommand();
        cmd.CommandText = $"SELECT il.name FROM pragma_index_list(@t, @db) il WHERE il.[unique] = 1 AND il.origin = 'c' " +
                          "AND (SELECT group_concat(name, ',') FROM (SELECT name FROM pragma_index_info(il.name, @db) ORDER BY seqno)) = @cols COLLATE NOCASE";
        cmd.Parameters.AddWithValue("@t", table);
        cmd.Parameters.AddWithValue("@db", db);
        cmd.Parameters.AddWithValue("@cols", string.Join(",", cols));
        var name = cmd.ExecuteScalar() as string;
        return name == null ? null : name[(name.IndexOf('.') + 1)..];
    }

    // ---------------------------------------------------------------- values of expressions

    object? Evaluate(ScalarExpression e, SqlType? type)
    {
        var t = new Translator(this);
        var x = t.Scalar(e, new Scope(null));
        if (type != null) x = Translator.Convert(x, type);
        using var cmd = Command("SELECT " + x.Sql, t.Bindings);
        return (x.Type ?? SqlType.NVarChar).FromSqlite(cmd.ExecuteScalar());
    }

    bool Predicate(BooleanExpression b)
    {
        var t = new Translator(this);
        var sql = $"SELECT CASE WHEN {t.Bool(b, new Scope(null))} THEN 1 ELSE 0 END";
        _engine.Log(this, ">> " + sql);
        using var cmd = Command(sql, t.Bindings);
        return (long)cmd.ExecuteScalar()! == 1;
    }

    /// <summary>SELECT @a = x, @b = y FROM ...: each row assigns in turn; no row leaves the
    /// variables as they were.</summary>
    void AssignFromSelect(SelectStatement sel, QuerySpecification qs, List<SqlResult> results)
    {
        if (!qs.SelectElements.All(x => x is SelectSetVariable { AssignmentKind: AssignmentKind.Equals }))
            throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
        var targets = qs.SelectElements.Cast<SelectSetVariable>()
            .Select(a => Variable(a.Variable.Name) ?? throw new SqlError(137, $"Must declare the scalar variable \"{a.Variable.Name}\".")).ToList();
        var t = new Translator(this);
        var with = t.With(sel.WithCtesAndXmlNamespaces);
        var q = t.Spec(qs, null, null, qs.SelectElements.Cast<SelectSetVariable>().Select(a => a.Expression).ToList());
        _engine.Log(this, ">> " + with + q.Sql);
        using var cmd = Command(with + q.Sql, t.Bindings);
        using var r = cmd.ExecuteReader();
        long n = 0;
        while (r.Read())
        {
            n++;
            for (var i = 0; i < targets.Count; i++)
                targets[i].Value = (targets[i].Type ?? q.Columns[i].Type).FromSqlite(r.GetValue(i));
        }
        LastRowCount = n;
        results.Add(new RowCount(_noCount ? -1 : n, StatementKind.Select));
    }

    /// <summary>The values of an EXEC's arguments by parameter name ("@x"), or by position
    /// ("#0", "#1", ...) when not named; OUTPUT arguments name their variable.</summary>
    Dictionary<string, (object? Value, Variable? Output)> Arguments(ExecuteStatement e)
    {
        if (e.ExecuteSpecification.ExecutableEntity is not ExecutableProcedureReference proc || proc.ProcedureReference?.ProcedureReference == null)
            throw Translator.Unsupported(e, "this EXEC");
        var args = new Dictionary<string, (object?, Variable?)>(StringComparer.OrdinalIgnoreCase);
        var position = 0;
        foreach (var p in proc.Parameters)
        {
            var output = p.IsOutput && p.ParameterValue is VariableReference v ? Variable(v.Name) : null;
            var value = p.ParameterValue switch
            {
                IdentifierLiteral word => word.Value, // EXEC p @x = word
                _ => Evaluate(p.ParameterValue, null),
            };
            args[p.Variable?.Name ?? "#" + position] = (value, output);
            position++;
        }
        return args;
    }

    // ---------------------------------------------------------------- transactions

    public void BeginTransaction()
    {
        lock (_lock)
        {
            if (TranCount == 0)
            {
                // The outermost BEGIN takes the engine-wide write gate and keeps it until commit
                // or rollback. Another session's write, even to other rows or another database,
                // waits up to 30 seconds and then fails with 1222, where SQL Server would lock
                // only the rows and objects touched.
                _engine.EnterWrite();
                try { Exec("BEGIN"); }
                catch { _engine.ExitWrite(); throw; }
            }
            TranCount++;
        }
    }

    public void Commit()
    {
        lock (_lock)
        {
            if (TranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (--TranCount > 0) return;
            try { Exec("COMMIT"); }
            catch (SqliteException e)
            {
                try { Exec("ROLLBACK"); } catch (SqliteException) { }
                throw Map(e, null);
            }
            finally { EndTransaction(); }
        }
    }

    public void Rollback()
    {
        lock (_lock)
        {
            if (TranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            TranCount = 0;
            try { Exec("ROLLBACK"); }
            finally
            {
                if (_schemaChangedInTransaction) _engine.InvalidateAll();
                EndTransaction();
            }
        }
    }

    void EndTransaction()
    {
        TranCount = 0;
        _schemaChangedInTransaction = false;
        _engine.ExitWrite();
    }

    public void Reset()
    {
        lock (_lock)
        {
            if (TranCount > 0) Rollback();
            CurrentKey = _loginKey;
            _identityInsert = null;
            _noCount = false;
        }
    }

    public void Dispose()
    {
        lock (_lock)
        {
            if (TranCount > 0)
            {
                try { Rollback(); } catch (SqliteException) { }
            }
            _conn.Dispose();
        }
    }
}

/// <summary>The database names a batch mentions (three- and four-part names, USE).</summary>
sealed class DatabaseNames : TSqlFragmentVisitor
{
    public HashSet<string> Names { get; } = new(StringComparer.OrdinalIgnoreCase);
    public override void Visit(SchemaObjectName node)
    {
        if (node.DatabaseIdentifier != null) Names.Add(node.DatabaseIdentifier.Value);
    }
    public override void Visit(MultiPartIdentifierCallTarget node)
    {
        if (node.MultiPartIdentifier.Count >= 2) Names.Add(node.MultiPartIdentifier.Identifiers[^2].Value);
    }
    public override void Visit(UseStatement node) => Names.Add(node.DatabaseName.Value);
}
