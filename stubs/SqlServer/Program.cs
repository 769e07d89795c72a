// Part of the SQL Server stand-in (stubs/SqlServer): the command line.
//   dotnet run --project stubs/SqlServer -- --port 14330 --data ./.data/sql [--fresh] [--log file]
//       --db ApiDb=a.sql,b.sql --db ErpDb=c.sql
// Runs until Ctrl-C or SIGTERM. Logs to the --log file, or to standard output without one.
using System.Runtime.InteropServices;
using Stubs.SqlServer;

// Parses the arguments into SqlServerOptions and sets the log writer, then serves with a
// SqlServerStandIn until the stop task completes, and disposes it; argument errors print the usage
// and return 2.
var options = new SqlServerOptions { DataDirectory = Path.GetFullPath(Path.Combine(".data", "sql")) };
string? logFile = null;
try
{
    for (int i = 0; i < args.Length; i++)
    {
        string Value() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{args[i]} needs a value");
        switch (args[i])
        {
            case "--port": options.Port = int.Parse(Value()); break;
            case "--data": options.DataDirectory = Path.GetFullPath(Value()); break;
            case "--fresh": options.Fresh = true; break;
            case "--log": logFile = Path.GetFullPath(Value()); break;
            case "--db":
                string spec = Value();
                int eq = spec.IndexOf('=');
                if (eq <= 0) throw new ArgumentException($"--db wants Name=script.sql[,script.sql], not '{spec}'");
                options.DatabaseScripts[spec[..eq]] = spec[(eq + 1)..]
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(Path.GetFullPath).ToList();
                break;
            default: throw new ArgumentException($"unknown argument '{args[i]}'");
        }
    }
}
catch (Exception ex) when (ex is ArgumentException or FormatException)
{
    Console.Error.WriteLine(ex.Message);
    Console.Error.WriteLine("usage: --port N --data DIR [--fresh] [--log FILE] [--db Name=a.sql,b.sql]...");
    return 2;
}

if (logFile is not null)
{
    Directory.CreateDirectory(Path.GetDirectoryName(logFile)!);
    options.Log = new StreamWriter(logFile, append: true) { AutoFlush = true };
}
else options.Log = Console.Out;

var stopped = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped.TrySetResult(); };
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stopped.TrySetResult(); });

using (var server = new SqlServerStandIn(options))
{
    server.Start();
    Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{server.Port}");
    await stopped.Task;
}
options.Log.Flush();
return 0;
