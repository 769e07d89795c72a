/*
 * Checks a supplied API pass by encrypting it with TripleDES and looking for an ApiConstants row
 * holding the same ciphertext. The result is true only when such a row is found.
 */
using System;
using api.Helpers;
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Services;

public class ApiPassService : IApiPassService
{
    private readonly AppDbContext _context;
    public ApiPassService(AppDbContext context)
    {
        _context = context;
    }

    public async Task<bool> CheckApiPassAsync(string apiPass)
    {
        // A single space is prepended before encryption. Stored passes must therefore have been
        // encrypted with the same prefix, or no row matches.
        var encryptedApiPass = CryptoApi.EncryptTripleDES(" " + apiPass);
        var result = await _context.ApiConstants
            .FirstOrDefaultAsync(x => x.ApiPass == encryptedApiPass);
        if (result != null && result.ApiPass == encryptedApiPass)
        {
            return true;
        }
        return false;
    }
}
