/*
 * Exchanges an API pass for an admin JWT. The pass from the query string is checked by the pass
 * service, and on success the JWT service issues an admin token, returned as a token property.
 */
using api.Interfaces;
using api.Services;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers
{
    [ApiController]
    [Route("api/dashboard")]
    public class DashboardController : ControllerBase
    {
        private readonly IApiPassService _apiPassService;
        private readonly JwtService _jwtService;

        public DashboardController(IApiPassService apiPassService, JwtService jwtService)
        {
            _apiPassService = apiPassService;
            _jwtService = jwtService;
        }

        [HttpGet("check-api-pass")]
        public async Task<IActionResult> CheckApiPass(string apiPass)
        {
            // Null or empty passes are refused with 400 before the service is called, so only a
            // pass that is present but rejected gives 401.
            if (string.IsNullOrEmpty(apiPass))
            {
                return BadRequest("API pass is required.");
            }

            if (await _apiPassService.CheckApiPassAsync(apiPass))
            {
                var token = _jwtService.GenerateAdminToken();
                return Ok(new { token });
            }

            return Unauthorized("Invalid API pass.");
        }
    }
}
