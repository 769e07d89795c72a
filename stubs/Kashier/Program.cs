// Stand-in for the Kashier payment API that PaymentService creates its sessions with, started by
// hand or by a launcher:
//   dotnet run --project stubs/Kashier -- --port 5082 --dir ./.data/kashier
// and, to complete a payment by hand, the x-kashier-signature of a webhook body (file, or - for stdin):
//   dotnet run --project stubs/Kashier -- sign --key <apiKey> --json webhook.json
using System.Runtime.InteropServices;
using Stubs.Kashier;

if (args.Length > 0 && args[0] == "sign")
{
    string? key = null, json = null;
    for (var i = 1; i < args.Length; i++)
    {
        switch (args[i])
        {
            case "--key" when i + 1 < args.Length: key = args[++i]; break;
            case "--json" when i + 1 < args.Length: json = args[++i]; break;
            default: key = null; i = args.Length; break;
        }
    }
    if (key == null || json == null)
    {
        Console.Error.WriteLine("usage: Stubs.Kashier sign --key <apiKey> --json <file|->");
        return 2;
    }
    var body = json == "-" ? Console.In.ReadToEnd() : File.ReadAllText(json);
    Console.WriteLine(KashierStandIn.Sign(body, key));
    return 0;
}

var port = 5082;
var dir = "./.data/kashier";
for (var i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--port" when i + 1 < args.Length: port = int.Parse(args[++i]); break;
        case "--dir" when i + 1 < args.Length: dir = args[++i]; break;
        default:
            Console.Error.WriteLine("usage: Stubs.Kashier [--port N] [--dir DIR]  |  Stubs.Kashier sign --key <apiKey> --json <file|->");
            return 2;
    }
}

await using var kashier = new KashierStandIn(dir, port);
await kashier.StartAsync();
Console.WriteLine($"Kashier stand-in listening on {kashier.BaseUrl} (POST /v3/payment/sessions)");
Console.WriteLine($"sessions: {kashier.SessionsDir}");

var stopped = new TaskCompletionSource();
using var onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stopped.TrySetResult(); });
using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stopped.TrySetResult(); });
await stopped.Task;
return 0;
