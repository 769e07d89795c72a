/*
 * Lists colors without any authorization attribute. Paging parameters from the query string are
 * bound into a PagedRequestDto, handed straight to the repository, and the result is returned as
 * 200.
 */
using api.Dtos;
using api.Interfaces;
using api.Mappers;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers
{
    [ApiController]
    [Route("api/colors")]
    public class ColorsController : ControllerBase
    {
        private readonly IColorsRepository _colorsRepository;

        public ColorsController(IColorsRepository colorsRepository)
        {
            _colorsRepository = colorsRepository;
        }

        [HttpGet]
        public async Task<IActionResult> GetAllColors(
            [FromQuery] PagedRequestDto pagedRequestDto
        )
        {
            var colors = await _colorsRepository.GetAllColorsAsync(pagedRequestDto);
            return Ok(colors);
        }
    }
}
