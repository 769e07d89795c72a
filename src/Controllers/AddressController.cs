/*
 * Lets a signed-in customer list, read, create, update and delete their own addresses. The client
 * id always comes from the token's NameIdentifier claim, never from the request. Each action that
 * takes an address id first runs BelongsToClientAsync, and only then calls the repository.
 * Entities and DTOs are converted through AddressMappers. Create and update read the address back
 * from the repository before building the response.
 */
using System.Security.Claims;
using api.Dtos.Address;
using api.Interfaces;
using api.Mappers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers
{
    [ApiController]
    [Route("api/address")]
    [Authorize(Policy = "CustomerOnly")]
    public class AddressController : ControllerBase
    {
        private readonly IAddressRepository _addressRepo;
        public AddressController(IAddressRepository addressRepo)
        {
            _addressRepo = addressRepo;
        }

        /// <summary>
        /// Get all addresses for the authenticated customer.
        /// </summary>
        [HttpGet("client")]
        public async Task<ActionResult<List<AddressDto>>> GetClientAddresses()
        {
            var userIdClaim = User.FindFirst(ClaimTypes.NameIdentifier)?.Value;
            var userId = int.Parse(userIdClaim);


            var addresses = await _addressRepo.GetClientAddressesAsync(userId);
            var dtos = addresses.Select(a => AddressMappers.ToDto(a)).ToList();
            return Ok(dtos);
        }

        /// <summary>
        /// Get a specific address by ID.
        /// </summary>
        [HttpGet("{addressId}")]
        public async Task<ActionResult<AddressDto>> GetAddressById(int addressId)
        {
            // An address owned by another client gets the same 404 as one that does not exist.
            if (!await BelongsToClientAsync(addressId))
                return NotFound();

            var address = await _addressRepo.GetAddressByIdAsync(addressId);
            if (address == null)
                return NotFound();

            return Ok(AddressMappers.ToDto(address));
        }


        /// <summary>
        /// Create a new address for the authenticated customer.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult<AddressDto>> AddAddress(AddressCreateDto dto)
        {
            var userIdClaim = User.FindFirst(ClaimTypes.NameIdentifier)?.Value;
            var userId = int.Parse(userIdClaim);
            // The owner is set from the token, so whatever ClientId the body carries is replaced
            // before mapping.
            dto.ClientId = userId;

            var address = AddressMappers.ToAddress(dto);
            var newAddress = await _addressRepo.AddAddressAsync(address);
            // Reads the address back by its new id so the response DTO is built from the stored
            // record; if that read returns null, the 201 response has a null body and a null route
            // value.
            var addressResult = await _addressRepo.GetAddressByIdAsync(newAddress.AddressId);
            var result = addressResult != null ? AddressMappers.ToDto(addressResult) : null;
            return CreatedAtAction(nameof(GetAddressById), new { addressId = result?.AddressId }, result);
        }

        /// <summary>
        /// Update an existing address.
        /// </summary>
        [HttpPut("{addressId}")]
        public async Task<ActionResult<AddressDto>> UpdateAddress(int addressId, AddressUpdateDto dto)
        {
            if (!await BelongsToClientAsync(addressId))
                return NotFound();

            // The mapper is given the route id, so the update targets the address that passed the
            // ownership check, whatever id the body holds.
            var address = await _addressRepo.UpdateAddressAsync(AddressMappers.ToAddress(dto, addressId));
            if (address == null)
                return NotFound();

            // Reload the updated address to return as DTO
            var updated = await _addressRepo.GetAddressByIdAsync(addressId);
            if (updated == null)
                return NotFound();

            return Ok(AddressMappers.ToDto(updated));
        }

        /// <summary>
        /// Delete an address.
        /// </summary>
        [HttpDelete("{addressId}")]
        public async Task<ActionResult> DeleteAddress(int addressId)
        {
            if (!await BelongsToClientAsync(addressId))
                return NotFound();

            var success = await _addressRepo.DeleteAddressAsync(addressId);
            if (!success)
                return NotFound();

            return NoContent();
        }

        /// <summary>
        /// Loads every address of the token's client and checks whether the id is among them, which
        /// costs one full list query per guarded request; int.Parse throws if the claim is missing
        /// or not numeric.
        /// </summary>
        private async Task<bool> BelongsToClientAsync(int addressId)
        {
            var userIdClaim = User.FindFirst(ClaimTypes.NameIdentifier)?.Value;
            var userId = int.Parse(userIdClaim);
            var addresses = await _addressRepo.GetClientAddressesAsync(userId);
            return addresses.Any(a => a.AddressId == addressId);
        }
    }
}
