/*
 * Sends one SMS through an HTTP gateway using credentials from the stored SMS settings. If no
 * settings are stored or verification is turned off, it returns false without contacting the
 * gateway.
 */
using System.Net;
using api.Constants.SMS;
using api.Interfaces;

namespace api.Services
{
    public class SMSService : ISMSService
    {
        private readonly ISMSSettingsRepository _smsSettingsRepo;
        private readonly HttpClient _httpClient;
        private readonly IConfiguration _configuration;

        public SMSService(ISMSSettingsRepository smsSettingsRepo, HttpClient httpClient, IConfiguration configuration
        )
        {
            _configuration = configuration;
            _smsSettingsRepo = smsSettingsRepo;
            _httpClient = httpClient;
        }

        public async Task<bool> SendSMSAsync(string toPhoneNumber, string message)
        {
            var smsSettings = await _smsSettingsRepo.GetSMSSettingsAsync();
            if (smsSettings == null || !smsSettings.UseSmsVerification)
            {
                return false;
            }
            // Every value travels URL-encoded in the query string with an empty body.
            // The gateway address is the SmsMisr:BaseUrl setting, by default the public one.
            var url = $"{_configuration["SmsMisr:BaseUrl"] ?? SMSConstants.BaseUrl}?environment=1" +
            $"&username={WebUtility.UrlEncode(smsSettings.Username)}&password={WebUtility.UrlEncode(smsSettings.Password)}&sender={WebUtility.UrlEncode(smsSettings.SenderId)}&mobile={WebUtility.UrlEncode(toPhoneNumber)}&language=1" +
            $"&message={WebUtility.UrlEncode(message)}";
            // True means only that the gateway answered with a 2xx status, not that the message
            // was delivered. Network exceptions propagate to the caller.
            var response = await _httpClient.PostAsync(url, null);
            return response.IsSuccessStatusCode;



        }
    }
}
