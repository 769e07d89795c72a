/*
 * Provides the country, state, city and region hierarchy. Each level has a GET list filtered by
 * its parent id, plus POST and DELETE actions that need AdminOnly on top of the class-level
 * CustomerOrAdmin policy. All actions go through ILocationRepository and convert between DTOs and
 * entities with the mapper extension methods. Deletes read a nullable bool from the repository:
 * null means the row was not found, false means it is still linked to addresses, and true means it
 * was removed.
 */
using api.Data;
using api.Dtos;
using api.Helpers;
using api.Interfaces;
using api.Mappers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers
{
    [ApiController]
    [Route("api")]
    [Authorize(Policy = "CustomerOrAdmin")]
    public class LocationsController : ControllerBase
    {
        /// <summary>
        /// This is the only dependency. All reads and writes for every level of the hierarchy go
        /// through it.
        /// </summary>
        private readonly ILocationRepository _repo;

        // Constructor injecting the repository
        public LocationsController(ILocationRepository repo)
        {
            _repo = repo;
        }


        // Get all countries
        [HttpGet("countries")]
        public async Task<IActionResult> GetCountries()
        {
            // Countries sit at the top of the hierarchy, so this read takes no parent filter.
            var countries = await _repo.GetCountriesAsync();
            var countriesDto = countries.Select(c => c.ToDto());
            return Ok(countriesDto);
        }


        // Get all states for a specific country
        [HttpGet("states/{countryId}")]
        public async Task<IActionResult> GetStates(int countryId)
        {
            // No 404 is produced for an unknown parent id. Whatever the repository returns is
            // mapped and sent with 200, and the city and region reads below work the same way.
            var states = await _repo.GetStatesByCountryAsync(countryId);
            var statesDto = states.Select(s => s.ToDto());
            return Ok(statesDto);
        }

        // Get all cities for a specific state
        [HttpGet("cities/{stateId}")]
        public async Task<IActionResult> GetCities(int stateId)
        {
            var cities = await _repo.GetCitiesByStateAsync(stateId);
            var citiesDto = cities.Select(c => c.ToDto());
            return Ok(citiesDto);
        }

        // Get all regions for a specific city
        [HttpGet("regions/{cityId}")]
        public async Task<IActionResult> GetRegions(int cityId)
        {
            var regions = await _repo.GetRegionsByCityAsync(cityId);
            var regionsDto = regions.Select(c => c.ToDto());
            return Ok(regionsDto);
        }

        [HttpPost("countries")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> AddCountry([FromBody] CountryCreateDto countryCreateDto)
        {
            // The create DTO becomes an entity before saving, and the entity the repository
            // returns is mapped back for the response. The other add actions follow the same
            // pattern.
            var country = await _repo.AddCountryAsync(countryCreateDto.ToCountry());

            return Ok(country.ToDto());
        }

        [HttpPost("states")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> AddState([FromBody] StateCreateDto stateCreateDto)
        {
            var state = await _repo.AddStateAsync(stateCreateDto.ToState());

            return Ok(state.ToDto());
        }

        [HttpPost("cities")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> AddCity([FromBody] CityCreateDto cityCreateDto)
        {
            var city = await _repo.AddCityAsync(cityCreateDto.ToCity());

            return Ok(city.ToDto());
        }

        [HttpPost("regions")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> AddRegion([FromBody] RegionCreateDto regionCreateDto)
        {
            var region = await _repo.AddRegionAsync(regionCreateDto.ToRegion());

            return Ok(region.ToDto());
        }

        [HttpDelete("countries/{id}")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> DeleteCountry(int id)
        {
            // Three outcomes are possible. A null result gives 404 "Country Not Found", false
            // gives 409 Conflict, and true gives 204 with no body.
            var isDeleted = await _repo.DeleteCountryAsync(id);
            if (isDeleted == null)
                return NotFound("Country Not Found");

            if (isDeleted == false)
                return Conflict("Cannot delete this country because it is linked to existing addresses.");

            return NoContent();
        }

        [HttpDelete("states/{id}")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> DeleteState(int id)
        {
            // This uses the same null, false and true mapping as countries, with state-specific
            // messages.
            var isDeleted = await _repo.DeleteStateAsync(id);

            if (isDeleted == null)
                return NotFound("State Not Found");

            if (isDeleted == false)
                return Conflict("Cannot delete this state because it is linked to existing addresses.");


            return NoContent();
        }

        [HttpDelete("cities/{id}")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> DeleteCity(int id)
        {
            // This uses the same three-way mapping, with 404, 409 or 204.
            var isDeleted = await _repo.DeleteCityAsync(id);
            if (isDeleted == null)
                return NotFound("City Not Found");

            if (isDeleted == false)
                return Conflict("Cannot delete this city because it is linked to existing addresses.");

            return NoContent();
        }

        [HttpDelete("regions/{id}")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> DeleteRegion(int id)
        {
            // This uses the same three-way mapping for regions.
            var isDeleted = await _repo.DeleteRegionAsync(id);
            if (isDeleted == null)
                return NotFound("Region Not Found");

            if (isDeleted == false)
                return Conflict("Cannot delete this region because it is linked to existing addresses.");

            return NoContent();
        }
    }
}
