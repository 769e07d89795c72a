/*
 * Rebuilds the current request's base URL from its scheme, host and path base.
 */
using Microsoft.AspNetCore.Http;

namespace api.Helpers
{
    public class UrlHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public UrlHelper(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public string GetBaseUrl()
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            // Outside a request every part is empty, so the result is just "://".
            return $"{request?.Scheme}://{request?.Host}{request?.PathBase}";
        }
    }
}
