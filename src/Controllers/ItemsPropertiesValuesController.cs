/*
 * Exposes HTTP endpoints for reading and changing the values attached to a unit's group
 * properties. Each action hands its request straight to IItemsPropertiesValuesRepository and
 * shapes entities with ItemPropertyValueMapper.ToDto. Reading is open to any caller, while adding,
 * updating and deleting require the AdminOnly policy. Update and delete treat a null repository
 * result as a missing record and answer 404.
 */
using api.Dtos.ItemPropertyValue;
using api.Interfaces;
using api.Mappers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers
{
    [ApiController]
    [Route("api/items-properties-values")]
    public class ItemsPropertiesValuesController : ControllerBase
    {
        private readonly IItemsPropertiesValuesRepository _itemsPropertiesValuesRepository;
        public ItemsPropertiesValuesController(IItemsPropertiesValuesRepository itemsPropertiesValuesRepository)
        {
            _itemsPropertiesValuesRepository = itemsPropertiesValuesRepository;
        }

        [HttpGet("{unitId}")]
        public async Task<ActionResult> GetItemPropertyValues(int unitId)
        {
            var itemPropertyValues = await _itemsPropertiesValuesRepository.GetItemPropertyValuesAsync(unitId);

            // Each stored value is mapped to its DTO lazily, so the Select runs when the response
            // is serialized.
            return Ok(itemPropertyValues.Select(ipv => ItemPropertyValueMapper.ToDto(ipv)));
        }

        [HttpPost]
        [Authorize(Policy = "AdminOnly")]
        public async Task<ActionResult> AddItemPropertyValue([FromBody] CreateItemPropertyValueDto createItemPropertyValueDto)
        {
            // The four DTO fields are passed by position. Nothing here checks the result before
            // mapping, so the repository's return value goes straight to ToDto.
            var newItemPropertyValue = await _itemsPropertiesValuesRepository.AddItemPropertyValue(
                createItemPropertyValueDto.UnitId,
                createItemPropertyValueDto.GroupPropertyId,
                createItemPropertyValueDto.Value,
                createItemPropertyValueDto.OptionId
            );

            return Ok(ItemPropertyValueMapper.ToDto(newItemPropertyValue));
        }

        [HttpPut("{itemPropertyValueId}")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<ActionResult<Models.ItemPropertyValue>> UpdateItemPropertyValue(
            int itemPropertyValueId,
            [FromBody] UpdateItemPropertyValueDto updateItemPropertyValueDto
        )
        {
            // The record is chosen by the route id. Only Value and OptionId come from the body.
            var updatedValue = await _itemsPropertiesValuesRepository.UpdateItemPropertyValue(
                itemPropertyValueId,
                updateItemPropertyValueDto.Value,
                updateItemPropertyValueDto.OptionId
            );

            if (updatedValue == null)
            {
                return NotFound();
            }

            return Ok(ItemPropertyValueMapper.ToDto(updatedValue));
        }

        [HttpDelete("{itemPropertyValueId}")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<ActionResult<Models.ItemPropertyValue>> DeleteItemProperty(int itemPropertyValueId)
        {
            var deletedValue = await _itemsPropertiesValuesRepository.DeleteItemProperty(itemPropertyValueId);

            if (deletedValue == null)
            {
                return NotFound();
            }

            // Unlike the other actions, the deleted entity is returned as the repository gives it,
            // not mapped to a DTO.
            return Ok(deletedValue);
        }
    }
}
