/*
 * Declares one async send of a message to a phone number, returning a bool.
 */
using api.Dtos.SMS;
using api.Models;

namespace api.Interfaces
{
    public interface ISMSService
    {
        Task<bool> SendSMSAsync(string toPhoneNumber, string message);
    }
}
