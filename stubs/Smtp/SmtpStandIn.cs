// Stand-in for the SMTP server (MailSettings:Host/Port) that api.Services.MailingService sends
// its mail through with MailKit: STARTTLS, AUTH with the sender_email/sender_password settings,
// then one message. The served SmtpServer package speaks the protocol; this class gives it a
// self-signed certificate kept between runs, accepts any login, and keeps every message it
// receives (in memory and as an .eml file) so a test or a person can read the verification code.
using System.Buffers;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MimeKit;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Mail;
using SmtpServer.Net;
using SmtpServer.Protocol;
using SmtpServer.Storage;
using SmtpServerHost = SmtpServer.SmtpServer;

namespace Stubs.Smtp;

/// <summary>One message as the stand-in received it.</summary>
/// <param name="From">Envelope sender (MAIL FROM).</param>
/// <param name="To">Envelope recipients (RCPT TO).</param>
/// <param name="Subject">Decoded Subject header.</param>
/// <param name="Body">Decoded body text: the text/plain part if there is one, else the HTML part.</param>
/// <param name="User">The user name given to AUTH, or null if the session did not authenticate.</param>
/// <param name="EmlPath">Where the raw message was written.</param>
public sealed record SmtpMessage(
    string From,
    IReadOnlyList<string> To,
    string Subject,
    string Body,
    string? User,
    string EmlPath,
    DateTimeOffset ReceivedAt);

public sealed class SmtpStandIn : IDisposable
{
    public const string PfxFileName = "smtp-standin.pfx";
    public const string PemFileName = "smtp-standin.pem";

    private readonly string _dir;
    private readonly int _requestedPort;
    private readonly List<SmtpMessage> _messages = new();
    private readonly CancellationTokenSource _stop = new();
    private SmtpServerHost? _server;
    private Task? _serverTask;
    private int _counter;

    /// <param name="dir">Folder for the certificate (PFX + PEM) and the messages/ folder.</param>
    /// <param name="port">Port on 127.0.0.1; 0 picks a free one (see <see cref="Port"/>).</param>
    public SmtpStandIn(string dir, int port = 0)
    {
        _dir = Path.GetFullPath(dir);
        _requestedPort = port;
        MessagesDir = Path.Combine(_dir, "messages");
    }

    /// <summary>The port actually bound, known once <see cref="StartAsync"/> has returned.</summary>
    public int Port { get; private set; }

    public string Host => "127.0.0.1";

    public string MessagesDir { get; }

    /// <summary>The PEM of the server certificate (to add to the SSL_CERT_FILE bundle).</summary>
    public string CertificatePemPath => Path.Combine(_dir, PemFileName);

    /// <summary>Raised after a message has been stored.</summary>
    public event Action<SmtpMessage>? MessageReceived;

    /// <summary>A snapshot of the messages received so far, oldest first.</summary>
    public IReadOnlyList<SmtpMessage> Messages
    {
        get { lock (_messages) return _messages.ToArray(); }
    }

    /// <summary>Starts listening and returns once the port is bound.</summary>
    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        if (_server != null) throw new InvalidOperationException("Already started.");
        Directory.CreateDirectory(MessagesDir);
        var certificate = LoadOrCreateCertificate(_dir);

        var options = new SmtpServerOptionsBuilder()
            .ServerName("localhost")
            .Endpoint(e => e
                .Endpoint(new IPEndPoint(IPAddress.Loopback, _requestedPort))
                .Certificate(certificate)          // not IsSecure: TLS comes with STARTTLS
                .AllowUnsecureAuthentication(false) // AUTH is offered only after STARTTLS
                .AuthenticationRequired(true))
            .Build();

        var bound = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
        var listeners = new EndpointListenerFactory();
        listeners.EndpointStarted += (_, e) => bound.TrySetResult(((IPEndPoint)e.LocalEndPoint).Port);

        var services = new ServiceProvider();
        services.Add(listeners);
        services.Add(new DelegatingUserAuthenticator((_, _) => true)); // any user, any password
        services.Add(new Store(this));

        _server = new SmtpServerHost(options, services);
        _serverTask = _server.StartAsync(_stop.Token);

        var first = await Task.WhenAny(bound.Task, _serverTask, Task.Delay(TimeSpan.FromSeconds(30), cancellationToken));
        if (first != bound.Task)
        {
            _stop.Cancel();
            if (first == _serverTask) await _serverTask; // rethrows why it could not listen
            cancellationToken.ThrowIfCancellationRequested();
            throw new TimeoutException($"SMTP stand-in did not bind 127.0.0.1:{_requestedPort}.");
        }
        Port = await bound.Task;
    }

    public void Start() => StartAsync().GetAwaiter().GetResult();

    public void Dispose()
    {
        if (!_stop.IsCancellationRequested) _stop.Cancel();
        try { _serverTask?.Wait(TimeSpan.FromSeconds(5)); }
        catch (AggregateException) { }
        _stop.Dispose();
    }

    /// <summary>
    /// Makes the self-signed certificate in <paramref name="dir"/> if it is missing or about to
    /// expire (else keeps the one there), and returns the path of its PEM.
    /// </summary>
    public static string EnsureCertificate(string dir)
    {
        using var _ = LoadOrCreateCertificate(dir);
        return Path.Combine(Path.GetFullPath(dir), PemFileName);
    }

    /// <summary>Loads the kept certificate (with its key) from <paramref name="dir"/>, making it first if needed.</summary>
    public static X509Certificate2 LoadOrCreateCertificate(string dir)
    {
        dir = Path.GetFullPath(dir);
        Directory.CreateDirectory(dir);
        var pfxPath = Path.Combine(dir, PfxFileName);
        var pemPath = Path.Combine(dir, PemFileName);

        if (File.Exists(pfxPath))
        {
            try
            {
                var kept = X509CertificateLoader.LoadPkcs12FromFile(pfxPath, null, X509KeyStorageFlags.Exportable);
                if (kept.HasPrivateKey && kept.NotAfter > DateTime.Now.AddDays(7) && kept.NotBefore < DateTime.Now)
                {
                    var pem = kept.ExportCertificatePem();
                    if (!File.Exists(pemPath) || File.ReadAllText(pemPath).Trim() != pem.Trim())
                        WriteAtomically(pemPath, System.Text.Encoding.ASCII.GetBytes(pem + "\n"));
                    return kept;
                }
                kept.Dispose();
            }
            catch (CryptographicException)
            {
                // unreadable: make a new one below
            }
        }

        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddDnsName("localhost");
        san.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(san.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
            new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false)); // serverAuth
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));

        using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
        var pfx = created.Export(X509ContentType.Pkcs12);
        WriteAtomically(pfxPath, pfx);
        WriteAtomically(pemPath, System.Text.Encoding.ASCII.GetBytes(created.ExportCertificatePem() + "\n"));
        return X509CertificateLoader.LoadPkcs12(pfx, null, X509KeyStorageFlags.Exportable);
    }

    private static void WriteAtomically(string path, byte[] content)
    {
        var temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        File.WriteAllBytes(temp, content);
        File.Move(temp, path, overwrite: true);
    }

    private SmtpMessage Keep(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer)
    {
        var raw = buffer.ToArray();
        var n = Interlocked.Increment(ref _counter);
        var now = DateTimeOffset.Now;
        var emlPath = Path.Combine(MessagesDir, $"{now:yyyyMMdd-HHmmss-fff}-{Environment.ProcessId}-{n:D4}.eml");
        File.WriteAllBytes(emlPath, raw);

        using var stream = new MemoryStream(raw);
        var mime = MimeMessage.Load(stream);
        var message = new SmtpMessage(
            From: transaction.From.AsAddress(),
            To: transaction.To.Select(m => m.AsAddress()).ToArray(),
            Subject: mime.Subject ?? string.Empty,
            Body: mime.TextBody ?? mime.HtmlBody ?? string.Empty,
            User: context.Authentication.IsAuthenticated ? context.Authentication.User : null,
            EmlPath: emlPath,
            ReceivedAt: now);

        lock (_messages) _messages.Add(message);
        MessageReceived?.Invoke(message);
        return message;
    }

    private sealed class Store(SmtpStandIn owner) : MessageStore
    {
        public override Task<SmtpResponse> SaveAsync(
            ISessionContext context, IMessageTransaction transaction,
            ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            owner.Keep(context, transaction, buffer);
            return Task.FromResult(SmtpResponse.Ok);
        }
    }
}
