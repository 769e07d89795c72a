/*
 * Sends one HTML email over SMTP. The sender address, password and display name come from the
 * settings service on every call, and the host and port come from the bound MailSettings. Uploaded
 * files are read into memory and attached, the message is sent over a STARTTLS connection, and the
 * outcome is reported as a bool. Any failure along the way becomes false rather than an exception.
 */
using api.Interfaces;
using api.Settings;
using MailKit.Security;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using MimeKit;

namespace api.Services
{
    public class MailingService : IMailingService
    {
        private readonly MailSettings _mailSettings;
        private readonly ISettingService _settingsService;
        public MailingService(IOptions<MailSettings> mailSettings, ISettingService settingsService)
        {
            _mailSettings = mailSettings.Value;
            _settingsService = settingsService;
        }

        public async Task<bool> SendEmailAsync(
            string mailTo,
            string subject,
            string body,
            IList<IFormFile>? attachments = null)
        {
            try
            {
                // Missing settings become empty strings; MailboxAddress.Parse then throws on the
                // empty address, which the catch below turns into false.
                var senderEmail = await _settingsService.GetAsync("sender_email") ?? string.Empty;
                var senderPassword = await _settingsService.GetAsync("sender_password") ?? string.Empty;
                var senderDisplayName = await _settingsService.GetAsync("sender_display_name") ?? string.Empty;

                var mail = new MimeMessage
                {
                    Sender = MailboxAddress.Parse(senderEmail),
                    Subject = subject
                };
                mail.To.Add(MailboxAddress.Parse(mailTo));

                var builder = new BodyBuilder();

                if (attachments != null)
                {
                    foreach (var file in attachments)
                    {
                        // Zero-length uploads are skipped silently rather than attached as empty
                        // files.
                        if (file.Length > 0)
                        {
                            using var ms = new MemoryStream();
                            // Each file is buffered whole in memory before being attached.
                            file.CopyTo(ms);
                            var fileBytes = ms.ToArray();
                            builder.Attachments.Add(file.FileName, fileBytes, ContentType.Parse(file.ContentType));
                        }
                    }
                }

                builder.HtmlBody = body;

                mail.Body = builder.ToMessageBody();
                // From carries the display name, while Sender, set above, carries the bare
                // address; both name the same mailbox.
                mail.From.Add(new MailboxAddress(senderDisplayName, senderEmail));

                using var smtp = new MailKit.Net.Smtp.SmtpClient();
                // STARTTLS is requested explicitly, so the server on the configured port must
                // offer it or Connect throws.
                smtp.Connect(_mailSettings.Host, _mailSettings.Port, SecureSocketOptions.StartTls);
                smtp.Authenticate(senderEmail, senderPassword);

                await smtp.SendAsync(mail);
                // Disconnect(true) sends QUIT before closing; the using declaration still disposes
                // the client if an earlier step throws.
                smtp.Disconnect(true);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
