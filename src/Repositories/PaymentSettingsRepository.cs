/*
 * Stores payment gateway settings in one row, keeping the four key fields encrypted in the
 * database and plain in memory. GetAsync reads the first row without tracking and decrypts each
 * non-null key in place. When no row exists, it saves and returns a default with no keys.
 * UpdateAsync encrypts a copy of the input, then either adds that copy or copies its fields onto
 * the existing tracked row. The caller's object is never encrypted and is what gets returned.
 */
using api.Helpers;
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories;

public class PaymentSettingsRepository : IPaymentSettingsRepository
{
    private readonly AppDbContext _context;

    public PaymentSettingsRepository(AppDbContext context)
    {
        _context = context;
    }

    public async Task<PaymentSettings?> GetAsync()
    {
        // AsNoTracking matters here: decrypting in place below would otherwise mark a tracked row
        // as modified, and a later save on this context could write the plain keys back.
        var settings = await _context.PaymentSettings.AsNoTracking().FirstOrDefaultAsync();
        if (settings == null)
        {
            var defaults = new PaymentSettings
            {
                MerchantId = "",
                ApiKey = null,
                SecretKey = null,
                TestApiKey = null,
                TestSecretKey = null,
                IsLive = false
            };
            _context.PaymentSettings.Add(defaults);
            await _context.SaveChangesAsync();
            return defaults;
        }

        // Null keys stay null; only stored values are passed to Decrypt.
        settings.ApiKey = settings.ApiKey == null ? null : PaymentSettingsEncryptionHelper.Decrypt(settings.ApiKey);
        settings.SecretKey = settings.SecretKey == null ? null : PaymentSettingsEncryptionHelper.Decrypt(settings.SecretKey);
        settings.TestApiKey = settings.TestApiKey == null ? null : PaymentSettingsEncryptionHelper.Decrypt(settings.TestApiKey);
        settings.TestSecretKey = settings.TestSecretKey == null ? null : PaymentSettingsEncryptionHelper.Decrypt(settings.TestSecretKey);
        return settings;
    }

    public async Task<PaymentSettings?> UpdateAsync(PaymentSettings settings)
    {
        var existing = await _context.PaymentSettings.FirstOrDefaultAsync();
        // A separate object is built so the caller's settings keep their plain keys and can be
        // returned as they are.
        var encryptedSettings = new PaymentSettings
        {
            MerchantId = settings.MerchantId,
            ApiKey = settings.ApiKey == null ? null : PaymentSettingsEncryptionHelper.Encrypt(settings.ApiKey),
            SecretKey = settings.SecretKey == null ? null : PaymentSettingsEncryptionHelper.Encrypt(settings.SecretKey),
            TestApiKey = settings.TestApiKey == null ? null : PaymentSettingsEncryptionHelper.Encrypt(settings.TestApiKey),
            TestSecretKey = settings.TestSecretKey == null ? null : PaymentSettingsEncryptionHelper.Encrypt(settings.TestSecretKey),
            IsLive = settings.IsLive
        };

        if (existing == null)
        {
            _context.PaymentSettings.Add(encryptedSettings);
        }
        else
        {
            existing.MerchantId = encryptedSettings.MerchantId;
            existing.ApiKey = encryptedSettings.ApiKey;
            existing.SecretKey = encryptedSettings.SecretKey;
            existing.TestApiKey = encryptedSettings.TestApiKey;
            existing.TestSecretKey = encryptedSettings.TestSecretKey;
            existing.IsLive = encryptedSettings.IsLive;
        }

        await _context.SaveChangesAsync();
        return settings;
    }
}
