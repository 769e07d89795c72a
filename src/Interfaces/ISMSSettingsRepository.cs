/*
 * Declares async read and update of a single SMSSettings object.
 */
using api.Dtos.SMS;
using api.Models;

namespace api.Interfaces
{
    public interface ISMSSettingsRepository
    {
        Task<SMSSettings> GetSMSSettingsAsync();
        Task<SMSSettings> UpdateSMSSettingsAsync(SMSSettings smsSettings);
    }
}
