// Stand-in for the SMS Misr gateway that SMSService posts to, started by hand or by a launcher:
//   dotnet run --project stubs/Sms -- --port 5081 --dir ./.data/sms
using System.Runtime.InteropServices;
using Stubs.Sms;

var port = 5081;
var dir = "./.data/sms";
for (var i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--port" when i + 1 < args.Length: port = int.Parse(args[++i]); break;
        case "--dir" when i + 1 < args.Length: dir = args[++i]; break;
        default:
            Console.Error.WriteLine("usage: Stubs.Sms [--port N] [--dir DIR]");
            return 2;
    }
}

await using var sms = new SmsStandIn(dir, port);
await sms.StartAsync();
Console.WriteLine($"SMS Misr stand-in listening on {sms.BaseUrl} (any path)");
Console.WriteLine($"messages: {sms.MessagesFile}");

var stopped = new TaskCompletionSource();
using var onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stopped.TrySetResult(); });
using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stopped.TrySetResult(); });
await stopped.Task;
return 0;
