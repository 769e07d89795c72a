using System.Net;
using api.Interfaces;

namespace api.Services
{
    public class SMSService : ISMSService
    {
        private readonly ISMSSettingsRepository _smsSettingsRepo;
        private readonly HttpClient _httpClient;

        public SMSService(ISMSSettingsRepository smsSettingsRepo, HttpClient httpClient
        )
        {
            _smsSettingsRepo = smsSettingsRepo;
            _httpClient = httpClient;
        }

        public async Task<bool> SendSMSAsync(string toPhoneNumber, string message)
        {
            var smsSettings = await _smsSettingsRepo.GetSMSSettingsAsync();
            // Gives false without any request when no settings row exists or verification is
            // switched off.
            if (smsSettings == null || !smsSettings.UseSmsVerification)
            {
                return false;
            }
            // Every value travels in the query string with an empty body; only the message is
            // URL-encoded.
            var url = $"{"https://smsmisr.com/api/SMS/"}?environment=1" +
            $"&username={smsSettings.Username}&password={smsSettings.Password}&sender={smsSettings.SenderId}&mobile={toPhoneNumber}&language=1" +
            $"&message={WebUtility.UrlEncode(message)}";
            var response = await _httpClient.PostAsync(url, null);
            // Success means only a 2xx status; the response body is not read.
            return response.IsSuccessStatusCode;



        }
    }
}
