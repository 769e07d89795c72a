/*
 * Converts addresses between the entity and its DTOs. ToDto reads outward and flattens country,
 * state and city into id and name pairs, while the two ToAddress overloads build new entities from
 * create and update payloads. The update overload takes the key from a separate argument instead
 * of the payload.
 */
using api.Dtos.Address;
using api.Models;

namespace api.Mappers
{
    public static class AddressMappers
    {
        /// <summary>
        /// Reads Country, State and City through their navigation objects, so all three must be
        /// loaded; if one is missing, a NullReferenceException is thrown instead of empty names
        /// being returned.
        /// </summary>
        public static AddressDto ToDto(this Address address)
        {
            return new AddressDto
            {
                AddressId = address.AddressId,
                ClientId = address.ClientId,
                FullName = address.FullName,
                PhoneNumber = address.PhoneNumber,
                CountryId = address.Country.CountryId,
                CountryName = address.Country.CountryName,
                StateId = address.State.StateId,
                StateName = address.State.StateName,
                CityId = address.City.CityId,
                CityName = address.City.CityName,
                StreetAddress = address.StreetAddress,
                Notes = address.Notes,
                IsDefault = address.IsDefault,
                CreatedAt = address.CreatedAt,
                UpdatedAt = address.UpdatedAt
            };
        }

        /// <summary>
        /// AddressId, CreatedAt and UpdatedAt are not set here and keep their default values.
        /// </summary>
        public static Address ToAddress(this AddressCreateDto dto)
        {
            return new Address
            {
                ClientId = dto.ClientId,
                CountryId = dto.CountryId,
                StateId = dto.StateId,
                CityId = dto.CityId,
                FullName = dto.FullName,
                PhoneNumber = dto.PhoneNumber,
                StreetAddress = dto.StreetAddress,
                Notes = dto.Notes,
                IsDefault = dto.IsDefault
            };
        }

        /// <summary>
        /// ClientId is not copied, so the returned entity carries its default ClientId; AddressId
        /// comes from the addressId argument.
        /// </summary>
        public static Address ToAddress(this AddressUpdateDto dto, int addressId)
        {
            return new Address
            {
                AddressId = addressId,
                CountryId = dto.CountryId,
                StateId = dto.StateId,
                CityId = dto.CityId,
                FullName = dto.FullName,
                PhoneNumber = dto.PhoneNumber,
                StreetAddress = dto.StreetAddress,
                Notes = dto.Notes,
                IsDefault = dto.IsDefault
            };
        }
    }
}
