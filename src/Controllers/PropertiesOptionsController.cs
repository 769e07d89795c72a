/*
 * Provides create, read, update and delete endpoints for property options, in the same shape as
 * the property endpoints: reads are public and writes require AdminOnly. Listing can be narrowed
 * by an optional group property id, which the repository receives as is, null included. Entities
 * go out through ToDto, and a null repository result becomes 404.
 */
using api.Dtos.PropertyOption;
using api.Interfaces;
using api.Mappers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers;

[ApiController]
[Route("api/properties-options")]
public class PropertiesOptionsController(IPropertiesOptionsRepository propertiesOptionsRepository) : ControllerBase
{
    private readonly IPropertiesOptionsRepository _propertiesOptionsRepository = propertiesOptionsRepository;

    /// <summary>
    /// groupPropertyId is bound from the query string. When it is absent, null is passed on and the
    /// repository decides what that selects.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetAllPropertiesOptions(int? groupPropertyId)
    {
        var properties = await _propertiesOptionsRepository.GetAllPropertiesOptionsAsync(groupPropertyId);
        return Ok(properties.Select(p => p.ToDto()));
    }

    [HttpGet("{propertyOptionId}")]
    public async Task<IActionResult> GetPropertyOptionById(int propertyOptionId)
    {
        var propertyOption = await _propertiesOptionsRepository.GetPropertyOptionByIdAsync(propertyOptionId);
        if (propertyOption == null)
        {
            return NotFound();
        }

        return Ok(propertyOption.ToDto());
    }

    [HttpPost]
    [Authorize(Policy = "AdminOnly")]
    public async Task<IActionResult> AddPropertyOption(CreatePropertyOptionDto createPropertyOptionDto)
    {
        var propertyOption = await _propertiesOptionsRepository.AddPropertyOptionAsync(createPropertyOptionDto.ToPropertyOption());
        // The route value is named propertyOptionId to match the parameter of
        // GetPropertyOptionById, while its value comes from the entity's OptionId.
        return CreatedAtAction(nameof(GetPropertyOptionById), new { propertyOptionId = propertyOption.OptionId }, propertyOption.ToDto());
    }

    /// <summary>
    /// With no route template, propertyOptionId is read from the query string and the DTO from the
    /// body.
    /// </summary>
    [HttpPut]
    [Authorize(Policy = "AdminOnly")]
    public async Task<IActionResult> UpdatePropertyOption(int propertyOptionId, UpdatePropertyOptionDto updatePropertyOptionDto)
    {
        var propertyOption = await _propertiesOptionsRepository.UpdatePropertyOptionAsync(propertyOptionId, updatePropertyOptionDto);
        if (propertyOption == null)
        {
            return NotFound();
        }

        return Ok(propertyOption.ToDto());
    }

    [HttpDelete("{propertyOptionId}")]
    [Authorize(Policy = "AdminOnly")]
    public async Task<IActionResult> DeletePropertyOption(int propertyOptionId)
    {
        var propertyOption = await _propertiesOptionsRepository.DeletePropertyOptionAsync(propertyOptionId);
        if (propertyOption == null)
        {
            return NotFound();
        }

        return Ok(propertyOption.ToDto());
    }
}
