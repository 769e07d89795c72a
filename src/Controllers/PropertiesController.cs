/*
 * Provides create, read, update and delete endpoints for properties, plus a list of property
 * types. Reads are open to any caller, while create, update and delete require the AdminOnly
 * policy. Each action calls the injected repository, turns a null result into 404 and maps
 * entities to DTOs with ToDto before returning them.
 */
using api.Dtos.Property;
using api.Helpers;
using api.Interfaces;
using api.Mappers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers;

[ApiController]
[Route("api/properties")]
public class PropertiesController(IPropertiesRepository propertiesRepository) : ControllerBase
{
    private readonly IPropertiesRepository _propertiesRepository = propertiesRepository;
    [HttpGet]
    public async Task<IActionResult> GetAllProperties()
    {
        var properties = await _propertiesRepository.GetAllPropertiesAsync();
        return Ok(properties.Select(p => p.ToDto()));
    }

    [HttpGet("{propertyId}")]
    public async Task<IActionResult> GetPropertyById(int propertyId)
    {
        var property = await _propertiesRepository.GetPropertyByIdAsync(propertyId);
        if (property == null)
        {
            return NotFound();
        }
        
        return Ok(property.ToDto());
    }

    [HttpPost]
    [Authorize(Policy = "AdminOnly")]
    public async Task<IActionResult> AddProperty(CreatePropertyDto createPropertyDto)
    {
        var property = await _propertiesRepository.AddPropertyAsync(createPropertyDto.ToProperty());
        // CreatedAtAction builds a Location header that points at GetPropertyById. The anonymous
        // object's member is named PropertyId, and route value names match the propertyId
        // parameter without regard to case.
        return CreatedAtAction(nameof(GetPropertyById), new {property.PropertyId}, property.ToDto());
    }

    /// <summary>
    /// With no route template, propertyId is read from the query string and the DTO from the body.
    /// </summary>
    [HttpPut]
    [Authorize(Policy = "AdminOnly")]
    public async Task<IActionResult> UpdateProperty(int propertyId, UpdatePropertyDto updatePropertyDto)
    {
        var property = await _propertiesRepository.UpdatePropertyAsync(propertyId, updatePropertyDto);
        if (property == null)
        {
            return NotFound();
        }

        return Ok(property.ToDto());
    }

    [HttpDelete("{propertyId}")]
    [Authorize(Policy = "AdminOnly")]
    public async Task<IActionResult> DeleteProperty(int propertyId)
    {
        var property = await _propertiesRepository.DeletePropertyAsync(propertyId);
        if (property == null)
        {
            return NotFound();
        }

        return Ok(property.ToDto());
    }

    [HttpGet("property-types")]
    public IActionResult GetPropertyTypes()
    {
        // The types come from a helper rather than the repository, so nothing is awaited.
        return Ok(PropertyTypeHelper.GetAll());
    }
}
