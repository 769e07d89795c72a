/*
 * Serves the item catalogue and its admin edits. Public reads go through the items service: a
 * filtered paged list, one item by unit id, name suggestions, best sellers and sales. Admin writes
 * need the AdminOnly policy. They go to the repository after ItemDetailsMapper converts the
 * request DTOs, or to the images service for uploads whose paths come from ItemImageHelper. Unit
 * details are keyed by the route id, while type details are keyed by the TypeId of the item found
 * for that unit.
 */
using api.Dtos;
using api.Dtos.Item;
using api.Helpers;
using api.Interfaces;
using api.Mappers;
using api.Repositories;
using api.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers
{
    [ApiController]
    [Route("api/items")]
    public class ItemsController : ControllerBase
    {
        private readonly IItemsRepository _itemsRepository;
        private readonly IItemsService _itemsService;
        private readonly IImagesService _imagesService;

        public ItemsController(
            IItemsRepository itemsRepository,
            IItemsService itemsService,
            IImagesService imagesService
        )
        {
            _imagesService = imagesService;
            _itemsService = itemsService;
            _itemsRepository = itemsRepository;
        }

        /// <summary>
        /// POST lets the optional FiltersQueryObject travel in the body while ItemsQueryObject
        /// binds from the query string; with no body, filters stays null.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult<PaginatedList<NItemDto>>> GetItemsAsync(
            [FromQuery] ItemsQueryObject query,
            [FromBody] FiltersQueryObject? filters = null
        )
        {
            var items = await _itemsService.GetAllItems(query, filters);
            return Ok(items);
        }

        [HttpGet("{unitId}")]
        public async Task<ActionResult<ItemDto>> GetItemByIdAsync(int unitId)
        {
            var item = await _itemsService.GetItemByUnitId(unitId);
            if (item == null)
            {
                return NotFound("Item not found.");
            }
            return Ok(item);
        }

        [HttpGet("names")]
        public async Task<ActionResult<List<ItemNameDto>>> GetItemsNamesAsync(
            [FromQuery] string searchQuery
        )
        {
            var itemsNamesDto = await _itemsService.GetItemsNames(searchQuery);
            return Ok(itemsNamesDto);
        }

        /// <summary>
        /// AllowAnonymous overrides the Authorize attribute for access, so callers without a token
        /// are still served.
        /// </summary>
        [HttpGet("best-sellers")]
        [Authorize(AuthenticationSchemes = "Customer")]
        [AllowAnonymous] // Allow access without authentication
        public async Task<ActionResult<List<ItemDto>>> GetBestSellersItemsAsync(
            [FromQuery] int pageNumber = 1,
            [FromQuery] int pageSize = 10
        )
        {
            var items = await _itemsService.GetBestSellersItems(pageNumber, pageSize);
            return Ok(items);
        }

        [HttpGet("sales")]
        [Authorize(AuthenticationSchemes = "Customer")]
        [AllowAnonymous] // Allow access without authentication
        public async Task<ActionResult<List<ItemDto>>> GetSalesItems(
            [FromQuery] int pageNumber = 1,
            [FromQuery] int pageSize = 10
        )
        {
            var items = await _itemsService.GetSalesItems(pageNumber, pageSize);
            return Ok(items);
        }

        [HttpPost("{unitId}/unit_details")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> UpdateItemUnitDetails(
            int unitId,
            [FromBody] UpdateUnitDetails updateUnitDetails
        )
        {
            // Checks model validation of the body explicitly, and any errors are returned as 400
            // with their details.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState); // Still returns proper validation errors
            }

            // The mapper combines the body with the route unitId, so the unit updated is the one
            // named in the URL.
            var updatedUnit = await _itemsRepository.UpdateUnitDetailsByUnitId(
                ItemDetailsMapper.ToUnitDetails(updateUnitDetails, unitId)
            );

            return Ok(updatedUnit);
        }

        [HttpPost("{unitId}/type_details")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> UpdateItemTypeDetails(
            int unitId,
            [FromBody] UpdateTypeDetails updateTypeDetails
        )
        {
            // The unit is loaded only to find its TypeId; if the unit does not exist, the request
            // stops with 404.
            var item = await _itemsRepository.GetItemByIdAsync(unitId);
            if (item == null)
            {
                return NotFound("Item not found.");
            }

            // A null TypeId becomes 0 through GetValueOrDefault before mapping.
            var updatedType = await _itemsRepository.UpdateTypeDetailsByTypeId(
                ItemDetailsMapper.ToTypeDetails(
                    updateTypeDetails,
                    item.TypeId.GetValueOrDefault()
                )
            );

            return Ok(updatedType);
        }

        [HttpPost("{unitId}/images")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> UploadItemImage(
            int unitId,
            IFormFile file,
            bool isMain
        )
        {
            if (file == null || file.Length == 0)
            {
                return BadRequest("No file uploaded.");
            }

            // A main image gets the fixed name "1"; other images pass null and leave naming to the
            // images service.
            var customName = isMain ? "1" : null;
            if (isMain)
            {
                // Removes the previous main image file before the new upload takes the fixed name.
                // For example, replacing unit 12's main image first removes the path
                // ItemImageHelper gives for unit 12.
                _imagesService.RemoveImageByFilePath(ItemImageHelper.GetItemImagePath(unitId));
            }
            var imagePath = await _imagesService.UploadFileAsync(
                ItemImageHelper.GetItemImagesDirectory(unitId),
                file,
                customName
            );

            return Ok(imagePath);
        }
    }
}
