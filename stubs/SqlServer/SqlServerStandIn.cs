// Part of the SQL Server stand-in (stubs/SqlServer): the host. Listens on 127.0.0.1 and serves each
// TDS connection on its own task with its own engine session. Started by Program or in-process by tests.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Stubs.SqlServer.Tds;

namespace Stubs.SqlServer;

public sealed class SqlServerStandIn : IDisposable
{
    private readonly SqlServerOptions _options;
    private readonly ISqlEngine _engine;
    private readonly bool _ownsEngine;
    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _stop = new();
    private readonly ConcurrentDictionary<TdsConnection, Task> _connections = new();
    private Task? _acceptLoop;
    private int _lastConnectionId;

    /// <summary>Uses <paramref name="engine"/>, or creates (and later disposes) an Engine.SqlEngine on the options.</summary>
    public SqlServerStandIn(SqlServerOptions options, ISqlEngine? engine = null)
    {
        _options = options;
        // One lock for every thread (connections, engine, jobs) that writes to the log.
        if (options.Log is not null) options.Log = TextWriter.Synchronized(options.Log);
        _ownsEngine = engine is null;
        _engine = engine ?? new Engine.SqlEngine(options);
        _listener = new TcpListener(IPAddress.Loopback, options.Port);
    }

    /// <summary>The bound port (a free one when options.Port is 0); valid after Start.</summary>
    public int Port { get; private set; }

    public void Start()
    {
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        Log("tds", $"listening on 127.0.0.1:{Port}");
        _acceptLoop = Task.Run(AcceptLoop);
    }

    private async Task AcceptLoop()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(_stop.Token); }
            catch (OperationCanceledException) { return; }
            catch (ObjectDisposedException) { return; }
            catch (SocketException ex)
            {
                if (_stop.IsCancellationRequested) return;
                Log("tds", $"accept failed: {ex.Message}");
                continue;
            }
            client.NoDelay = true;
            string who = $"tds#{Interlocked.Increment(ref _lastConnectionId)}";
            var connection = new TdsConnection(client, _engine, text => Log(who, text));
            var task = new Task(connection.Run, TaskCreationOptions.LongRunning);
            _connections[connection] = task;
            _ = task.ContinueWith(_ => _connections.TryRemove(connection, out Task? _), TaskScheduler.Default);
            task.Start();
        }
    }

    /// <summary>One line in the engine's format, under the lock the engine also takes on the log.</summary>
    private void Log(string who, string text)
    {
        if (_options.Log is not { } log) return;
        lock (log)
        {
            log.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{who}] {text}");
            log.Flush();
        }
    }

    /// <summary>Stops listening, closes the open connections (their sessions are disposed) and the own engine.</summary>
    public void Dispose()
    {
        if (_stop.IsCancellationRequested) return;
        _stop.Cancel();
        _listener.Stop();
        try { _acceptLoop?.Wait(TimeSpan.FromSeconds(5)); } catch (AggregateException) { }
        foreach (var connection in _connections.Keys) connection.Close();
        Task.WaitAll(_connections.Values.ToArray(), TimeSpan.FromSeconds(10));
        if (_ownsEngine) _engine.Dispose();
        _stop.Dispose();
    }
}
