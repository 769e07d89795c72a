/*
 * Declares one async email send with optional form-file attachments, returning a bool.
 */
using Microsoft.AspNetCore.Http;

namespace api.Services
{
    public interface IMailingService
    {
        Task<bool> SendEmailAsync(string mailTo, string subject, string body, IList<IFormFile>? attachments = null);
    }
}
