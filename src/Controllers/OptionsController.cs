/*
 * Gives administrators read access to stored options through IOptionsRepository. Callers can get
 * the full list, or one value looked up by its code, with 404 when that lookup returns null.
 */
using api.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers
{
    [ApiController]
    [Route("api/options")]
    [Authorize(Policy = "AdminOnly")]
    public class OptionsController : ControllerBase
    {
        private readonly IOptionsRepository _optionsRepository;

        public OptionsController(IOptionsRepository optionsRepository)
        {
            _optionsRepository = optionsRepository;
        }

        [HttpGet]
        public async Task<IActionResult> GetAllOptions()
        {
            var options = await _optionsRepository.GetAllOptionsAsync();

            return Ok(options);
        }


        [HttpGet("{optionCode}")]
        public IActionResult GetOptionValueByCode(string optionCode)
        {
            // This lookup is synchronous, unlike the list read above, so the action returns
            // IActionResult without awaiting.
            var optionValue = _optionsRepository.GetOptionValueByCode(optionCode);

            if (optionValue == null)
                return NotFound();

            return Ok(optionValue);
        }
    }
}
