/*
 * Lets admins list cities with their shipping prices and set a city's price, and lets customers or
 * admins read a single city. Every lookup and the upsert go through the repository, and cities are
 * mapped with ToDtoWithShippingPrice.
 */
using api.Dtos;
using api.Interfaces;
using api.Mappers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers;

[ApiController]
[Route("api/shipping-prices")]
public class ShippingPricesController : ControllerBase
{
    private IShippingPricesRepository _repo;
    public ShippingPricesController(IShippingPricesRepository repo)
    {
        this._repo = repo;
    }
    
    [HttpGet]
    [Authorize(Policy = "AdminOnly")]
    public async Task<IActionResult> GetCities(int countryId, int? stateId)
    {
       
        // countryId and stateId come from the query string. stateId may be null and is passed to
        // the repository unchanged.
        var cities = await this._repo.GetCitiesWithShippingPrice(countryId,stateId);
        
        var cityDto = cities.Select(c => c.ToDtoWithShippingPrice());
        
        return Ok(cityDto);
    }
    
    [HttpGet("{cityId}")]
    [Authorize(Policy = "CustomerOrAdmin")]
    public async Task<IActionResult> GetCity(int cityId)
    {
        var city = await _repo.GetCityById(cityId);
        
        return Ok(city?.ToDtoWithShippingPrice());
    }
    
    [HttpPut]
    [Authorize(Policy = "AdminOnly")]
    public async Task<IActionResult> UpsertShippingPrice([FromBody] UpdateShippingPriceDto dto)
    {
        // The city is looked up first, so an unknown id returns 404 before any price is written.
        // The id of the stored city is then used for the upsert.
        var city = await _repo.GetCityById(dto.CityId);

        if (city == null)
            return NotFound("City not found");
        
        await _repo.UpsertShippingPrice(
            city.CityId,
            dto.Price
        );

        return Ok(new
        {
            CityId = city.CityId,
            Price = dto.Price
        });
    }
}
