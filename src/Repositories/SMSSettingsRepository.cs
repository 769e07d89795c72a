/*
 * Stores the SMS gateway settings as a single row that is created on demand. Get creates and saves
 * an empty default row when the table is empty. Update changes the first row or adds one, so both
 * methods always work on the first row found.
 */
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories
{
    public class SMSSettingsRepository : ISMSSettingsRepository
    {
        private readonly AppDbContext _context;

        public SMSSettingsRepository(AppDbContext context)
        {
            _context = context;
        }

        public async Task<SMSSettings> GetSMSSettingsAsync()
        {
            // Only the first row is read, so the table is treated as holding one settings record.
            var setting = await _context.SMSSettings.FirstOrDefaultAsync();
            if (setting != null)
                return setting;

            // The defaults are empty credentials with verification off, so SMS verification stays
            // disabled until settings are saved.
            var defaults = new SMSSettings
            {
                Username = "",
                Password = "",
                SenderId = "",
                UseSmsVerification = false
            };

            _context.SMSSettings.Add(defaults);
            // Reading is not free of side effects: the first call on an empty table writes a row.
            await _context.SaveChangesAsync();

            return defaults;
        }


        public async Task<SMSSettings> UpdateSMSSettingsAsync(SMSSettings smsSettings)
        {
            var setting = await _context.SMSSettings.FirstOrDefaultAsync();
            if (setting == null)
            {
                setting = new SMSSettings();
                _context.SMSSettings.Add(setting);
            }

            // Only these four fields are copied, so any other values on the argument are ignored.
            setting.Username = smsSettings.Username;
            setting.Password = smsSettings.Password;
            setting.SenderId = smsSettings.SenderId;
            setting.UseSmsVerification = smsSettings.UseSmsVerification;

            await _context.SaveChangesAsync();
            // The returned object is the tracked entity, not the argument passed in.
            return setting;
        }
    }
}
