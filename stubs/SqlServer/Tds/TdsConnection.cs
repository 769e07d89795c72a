// Part of the SQL Server stand-in (stubs/SqlServer): one client connection. Answers PRELOGIN and
// LOGIN7, then turns each SQL batch, sp_executesql RPC and transaction-manager request into calls
// on its ISqlSession and the returned SqlResults into TDS tokens.
using System.Buffers.Binary;
using System.Net.Sockets;

namespace Stubs.SqlServer.Tds;

internal sealed class TdsConnection(TcpClient client, ISqlEngine engine, Action<string> log)
{
    private readonly record struct DoneInfo(ushort Status, ushort CurCmd, long Count);

    private readonly NetworkStream _stream = client.GetStream();
    private TdsWriter _w = null!;
    private ISqlSession? _session;
    private long _transactionId;      // the descriptor the client holds; 0 = none
    private long _lastTransactionId;

    /// <summary>Serves the connection until the client leaves or <see cref="Close"/>; never throws.</summary>
    public void Run()
    {
        log($"connected from {client.Client.RemoteEndPoint}");
        try
        {
            var reader = new TdsPacketReader(_stream);
            _w = new TdsWriter(_stream);
            while (reader.Read() is { } message) Handle(message);
            log("closed by the client");
        }
        catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException)
        {
            log($"closed ({ex.GetType().Name}: {ex.Message})");
        }
        catch (Exception ex)
        {
            log($"connection dropped: {ex}");
        }
        finally
        {
            try { _session?.Dispose(); }
            catch (Exception ex) { log($"session dispose failed: {ex.Message}"); }
            client.Dispose();
        }
    }

    public void Close() => client.Dispose();

    private void Handle(TdsMessage m)
    {
        switch (m.Type)
        {
            case PacketType.PreLogin:
                _w.PreLoginReply();
                _w.EndMessage();
                return;
            case PacketType.Login7:
                Login(m.Payload);
                return;
            case PacketType.Attention:
                // Requests run to their end before the next message is read, so the reply is already out.
                log("attention");
                _w.Done(Done.Token, Done.Attention, 0, 0);
                _w.EndMessage();
                return;
        }
        try
        {
            if (_session is null) throw new InvalidOperationException("login first");
            if (m.Reset)
            {
                _session.Reset();
                _transactionId = 0;
            }
            switch (m.Type)
            {
                case PacketType.SqlBatch:
                    WriteResults(_session.ExecuteBatch(TdsRequests.ParseBatch(m.Payload)), null);
                    break;
                case PacketType.Rpc:
                    Rpc(TdsRequests.ParseRpc(m.Payload));
                    break;
                case PacketType.TransactionManager:
                    Transaction(TdsRequests.ParseTransaction(m.Payload));
                    break;
                default:
                    // Message types SQL Server accepts, such as bulk load, are rejected here with
                    // error 50000.
                    throw new NotSupportedException($"TDS message type 0x{m.Type:X2} is not supported");
            }
        }
        catch (Exception ex) when (ex is not (IOException or SocketException or ObjectDisposedException))
        {
            log($"request failed: {ex}");
            // Every failed request is reported as error 50000 with severity 16 and the exception's
            // text, whereas SQL Server sends the specific error number and severity of the
            // failure.
            _w.Message(50000, 16, ex.Message);
            _w.Done(Done.Token, Done.Error, 0, 0);
            _w.EndMessage();
        }
    }

    private void Login(byte[] payload)
    {
        // The password is not read and nothing is authenticated: any user name gets a session,
        // unlike SQL Server, which rejects unknown logins or wrong passwords.
        var login = TdsRequests.ParseLogin7(payload);
        // With no database in the login this stub always opens master, whereas SQL Server uses the
        // login's configured default database.
        string database = login.Database.Length > 0 ? login.Database : "master";
        log($"login user={login.User} database={database} packet={login.PacketSize} app={login.AppName}");
        try
        {
            _session?.Dispose();
            _session = engine.OpenSession(database, login.User);
        }
        catch (Exception ex)
        {
            log($"login failed: {ex}");
            _w.Message(4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed. {ex.Message}");
            _w.Done(Done.Token, Done.Error, 0, 0);
            _w.EndMessage();
            return;
        }
        int packetSize = login.PacketSize is >= 512 and <= 32767 ? login.PacketSize : 4096;
        _w.EnvChangeText(EnvChange.Database, _session.Database, "master");
        _w.EnvChangeBytes(EnvChange.Collation, TdsValues.Collation, []);
        _w.EnvChangeText(EnvChange.PacketSize, packetSize.ToString(), "4096");
        _w.LoginAck();
        _w.Done(Done.Token, 0, 0, 0);
        _w.EndMessage();
        _w.PacketSize = packetSize;
    }

    private void Rpc(RpcRequest rpc)
    {
        string sql;
        List<SqlParam> args;
        int firstOrdinal;
        // Only sp_executesql (id 10) and procedures called by name are handled. Other well-known
        // procedure ids, such as sp_prepare or sp_execute, which SQL Server accepts, end in a
        // NotSupportedException.
        if (rpc.ProcId == 10 || rpc.ProcName is "sp_executesql" or "sys.sp_executesql")
        {
            // statement, then the declaration string (unused: parameters carry their types), then the values
            if (rpc.Parameters.Count == 0 || rpc.Parameters[0].Value is not string statement)
                throw new InvalidOperationException("sp_executesql without a statement");
            sql = statement;
            firstOrdinal = Math.Min(2, rpc.Parameters.Count);
            args = rpc.Parameters.Skip(firstOrdinal).ToList();
        }
        else if (!string.IsNullOrEmpty(rpc.ProcName))
        {
            // A procedure called by name (CommandType.StoredProcedure): run as EXEC with named arguments.
            firstOrdinal = 0;
            args = rpc.Parameters.Select((p, i) => p.Name.Length > 0 ? p : p with { Name = $"@__{i}" }).ToList();
            sql = $"EXEC {rpc.ProcName} " + string.Join(", ",
                args.Select(p => $"{p.Name} = {p.Name}{(p.IsOutput ? " OUTPUT" : "")}"));
            log($"RPC by name: {sql}");
        }
        else throw new NotSupportedException($"RPC procedure id {rpc.ProcId} is not supported");

        WriteResults(_session!.ExecuteRpc(sql, args), args, firstOrdinal);
    }

    private void Transaction(TransactionRequest tm)
    {
        log($"transaction {tm.Kind} {tm.Name}".TrimEnd());
        Exception? failure = null;
        try
        {
            switch (tm.Kind)
            {
                case TmRequest.Begin: _session!.BeginTransaction(); break;
                case TmRequest.Commit: _session!.Commit(); break;
                case TmRequest.Rollback when tm.Name.Length == 0: _session!.Rollback(); break;
                // Savepoints, and a rollback to a named savepoint, fail here, although SQL Server
                // supports them.
                default: throw new NotSupportedException("savepoints are not supported by the stand-in");
            }
        }
        catch (Exception ex)
        {
            log($"transaction {tm.Kind} failed: {ex.Message}");
            failure = ex;
        }
        if (failure is not null) _w.Message(50000, 16, failure.Message);
        SyncTransaction(rolledBack: tm.Kind == TmRequest.Rollback || failure is not null);
        _w.Done(Done.Token, failure is null ? (ushort)0 : Done.Error, 0, 0);
        _w.EndMessage();
    }

    /// <summary>Tells the client when the session's transaction began or ended (ENVCHANGE 8/9/10, tds.md §10).</summary>
    private void SyncTransaction(bool rolledBack)
    {
        bool inTransaction = _session!.InTransaction;
        Span<byte> descriptor = stackalloc byte[8];
        if (inTransaction && _transactionId == 0)
        {
            _transactionId = ++_lastTransactionId;
            BinaryPrimitives.WriteInt64LittleEndian(descriptor, _transactionId);
            _w.EnvChangeBytes(EnvChange.BeginTran, descriptor, []);
        }
        else if (!inTransaction && _transactionId != 0)
        {
            BinaryPrimitives.WriteInt64LittleEndian(descriptor, _transactionId);
            _w.EnvChangeBytes(rolledBack ? EnvChange.RollbackTran : EnvChange.CommitTran, [], descriptor);
            _transactionId = 0;
        }
    }

    /// <summary>
    /// Writes the reply to a batch (rpcArgs null: DONE per statement) or an RPC (DONEINPROC per statement,
    /// RETURNSTATUS, a RETURNVALUE per OUTPUT parameter, DONEPROC). Only the last DONE lacks the MORE bit.
    /// </summary>
    private void WriteResults(IReadOnlyList<SqlResult> results, List<SqlParam>? rpcArgs, int firstOrdinal = 0)
    {
        byte doneToken = rpcArgs is null ? Done.Token : Done.InProcToken;
        DoneInfo? pending = null;
        bool anyError = false;
        var outputs = new Dictionary<string, OutputValue>(StringComparer.OrdinalIgnoreCase);

        void FlushPending()
        {
            if (pending is { } p) _w.Done(doneToken, (ushort)(p.Status | Done.More), p.CurCmd, p.Count);
            pending = null;
        }
        // A RowCount right after a row set or an error ends that same statement.
        DoneInfo? TakeRowCount(ref int i)
        {
            if (i + 1 >= results.Count || results[i + 1] is not RowCount rc) return null;
            i++;
            return DoneFor(rc);
        }

        for (int i = 0; i < results.Count; i++)
        {
            switch (results[i])
            {
                case RowSet rowSet:
                {
                    FlushPending();
                    bool ok = WriteRowSet(rowSet, out int sent);
                    var done = TakeRowCount(ref i);
                    // An error right after the rows (no RowCount between) failed that same statement.
                    if (done is null && i + 1 < results.Count && results[i + 1] is ErrorResult { Class: > 10 } late)
                    {
                        i++;
                        _w.Message(late.Number, late.Class, late.Message);
                        ok = false;
                    }
                    var rowSetDone = done ?? new DoneInfo(Done.Count, Done.CurCmd(StatementKind.Select), sent);
                    if (!ok) { anyError = true; rowSetDone = rowSetDone with { Status = (ushort)(rowSetDone.Status | Done.Error) }; }
                    pending = rowSetDone;
                    break;
                }
                case RowCount rowCount:
                    FlushPending();
                    pending = DoneFor(rowCount);
                    break;
                case ErrorResult error:
                    FlushPending();
                    _w.Message(error.Number, error.Class, error.Message);
                    if (error.Class > 10)
                    {
                        anyError = true;
                        var done = TakeRowCount(ref i) ?? new DoneInfo(0, 0, 0);
                        pending = done with { Status = (ushort)(done.Status | Done.Error) };
                    }
                    break;
                case OutputValue output:
                    outputs[output.Name.StartsWith('@') ? output.Name : "@" + output.Name] = output;
                    break;
                case DatabaseChanged changed:
                    _w.EnvChangeText(EnvChange.Database, changed.NewDatabase, changed.OldDatabase);
                    break;
            }
        }
        SyncTransaction(rolledBack: anyError);

        if (rpcArgs is null)
        {
            var last = pending ?? new DoneInfo(0, 0, 0);
            _w.Done(Done.Token, last.Status, last.CurCmd, last.Count);
        }
        else
        {
            FlushPending();
            // The return status is always 0, unlike SQL Server, which sends the value the
            // procedure returned.
            _w.ReturnStatus(0);
            for (int i = 0; i < rpcArgs.Count; i++)
            {
                var p = rpcArgs[i];
                if (!p.IsOutput) continue;
                // An OUTPUT parameter the engine did not set keeps its input value, as in SQL Server.
                var (kind, value) = outputs.TryGetValue(p.Name, out var o) ? (o.Kind, o.Value) : (p.Kind, p.Value);
                byte precision = kind == p.Kind ? p.Precision : (byte)0, scale = kind == p.Kind ? p.Scale : (byte)0;
                object? converted;
                try { converted = TdsValues.ToKind(kind, value, precision, scale); }
                catch (Exception ex)
                {
                    log($"output {p.Name}: {ex.Message}");
                    _w.Message(245, 16, $"Conversion failed for output parameter {p.Name} ({kind}): {ex.Message}");
                    converted = null;
                }
                _w.ReturnValue((ushort)(firstOrdinal + i), p.Name, kind, converted, precision, scale);
            }
            _w.Done(Done.ProcToken, 0, 0xE0, 0);
        }
        _w.EndMessage();
    }

    /// <summary>DONE for a statement's row count; a negative count means none (no COUNT bit, as under NOCOUNT).</summary>
    private static DoneInfo DoneFor(RowCount rc) =>
        rc.Count < 0 ? new DoneInfo(0, Done.CurCmd(rc.Kind), 0) : new DoneInfo(Done.Count, Done.CurCmd(rc.Kind), rc.Count);

    /// <summary>COLMETADATA and the rows; a value that does not convert to its column ends the set with an ERROR.</summary>
    private bool WriteRowSet(RowSet rowSet, out int sent)
    {
        sent = 0;
        var columns = rowSet.Columns;
        if (columns.Count == 0) return true;
        _w.ColMetadata(columns);
        var values = new object?[columns.Count];
        foreach (var row in rowSet.Rows)
        {
            int c = 0;
            try
            {
                if (row.Length != columns.Count)
                    throw new InvalidDataException($"the row has {row.Length} values for {columns.Count} columns");
                for (; c < columns.Count; c++)
                    values[c] = TdsValues.ToKind(columns[c].Kind, row[c], columns[c].Precision, columns[c].Scale);
            }
            catch (Exception ex)
            {
                string column = c < columns.Count ? $"column {c + 1} '{columns[c].Name}' ({columns[c].Kind})" : "a row";
                string value = c < row.Length ? $"value '{row[c]}' ({row[c]?.GetType().Name})" : "";
                log($"conversion failed: {column} {value}: {ex.Message}");
                _w.Message(245, 16, $"Conversion failed for {column} {value}: {ex.Message}");
                return false;
            }
            _w.Row(columns, values);
            sent++;
        }
        return true;
    }
}
