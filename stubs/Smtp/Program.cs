// Stand-in for the SMTP server that MailingService sends through, started by hand or by a launcher:
//   dotnet run --project stubs/Smtp -- --port 2525 --dir ./.data/smtp
//   dotnet run --project stubs/Smtp -- --make-cert --dir ./.data/smtp   (prints the PEM path only)
using System.Runtime.InteropServices;
using Stubs.Smtp;

var port = 2525;
var dir = "./.data/smtp";
var makeCertOnly = false;
for (var i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--port" when i + 1 < args.Length: port = int.Parse(args[++i]); break;
        case "--dir" when i + 1 < args.Length: dir = args[++i]; break;
        case "--make-cert": makeCertOnly = true; break;
        default:
            Console.Error.WriteLine("usage: Stubs.Smtp [--port N] [--dir DIR] [--make-cert]");
            return 2;
    }
}

if (makeCertOnly)
{
    Console.WriteLine(SmtpStandIn.EnsureCertificate(dir));
    return 0;
}

using var smtp = new SmtpStandIn(dir, port);
smtp.MessageReceived += m =>
    Console.WriteLine($"{m.ReceivedAt:HH:mm:ss} mail from {m.From} to {string.Join(", ", m.To)}: \"{m.Subject}\" -> {m.EmlPath}");
await smtp.StartAsync();
Console.WriteLine($"SMTP stand-in listening on {smtp.Host}:{smtp.Port} (STARTTLS, any login)");
Console.WriteLine($"certificate: {smtp.CertificatePemPath}");
Console.WriteLine($"messages:    {smtp.MessagesDir}");

var stopped = new TaskCompletionSource();
using var onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stopped.TrySetResult(); });
using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stopped.TrySetResult(); });
await stopped.Task;
return 0;
