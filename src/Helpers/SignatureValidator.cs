/*
 * Checks a webhook signature by rebuilding the signed string from the request data and comparing
 * its HMAC-SHA256 to the received value. The request lists which fields were signed. Each listed
 * field is read by reflection from the data object, formatted, URL-encoded and joined as key=value
 * pairs in key order. The result is hashed with the API key and compared as lowercase hex.
 */
using api.Dtos.Payment;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace api.Helpers
{
    public static class SignatureValidator
    {
        public static bool ValidateSignature(WebHookRequest request, string receivedSignature, string apiKey)
        {
            // Missing data or an empty key list throws rather than returning false.
            if (request.Data == null)
                throw new Exception("Missing data in webhook request.");

            if (request.Data.SignatureKeys == null || request.Data.SignatureKeys.Count == 0)
                throw new Exception("Missing or empty signatureKeys in webhook request.");

            // Sorting ignores case, so keys "b" and "A" give "A=...&b=...".
            var sortedKeys = request.Data.SignatureKeys
                .OrderBy(k => k, StringComparer.OrdinalIgnoreCase)
                .ToList();

            var pairs = new List<string>();

            foreach (var key in sortedKeys)
            {
                // The lookup ignores case, so a listed key only needs to match a public instance
                // property name apart from letter case.
                var propInfo = typeof(WebHookRequest.WebHookDataDto).GetProperty(
                    key,
                    BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance
                );

                // Unknown keys and null values are skipped without a trace, so they add nothing to
                // the signed string.
                if (propInfo == null)
                    continue;

                var value = propInfo.GetValue(request.Data);
                if (value == null)
                    continue;

                // DateTimes are converted to UTC with milliseconds and a Z suffix. Other values
                // use their own ToString.
                string stringValue = value is DateTime dt
                    ? dt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ")
                    : value.ToString();

                // The key is written with the spelling it had in the request, not the property's
                // name.
                pairs.Add($"{key}={UrlEncode(stringValue)}");
            }

            var concatenatedString = string.Join("&", pairs);
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(apiKey));
            var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(concatenatedString));
            // The hash is written as lowercase hex without dashes, and the comparison below
            // ignores case.
            var expectedSignature = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();

            return string.Equals(receivedSignature, expectedSignature, StringComparison.OrdinalIgnoreCase);

         
        }


        internal static string UrlEncode(string value) => Uri.EscapeDataString(value);

    }
}
