/*
 * Address as sent back to a client, with the country, state and city names beside their ids; each
 * name is nullable, while each id is not.
 */
namespace api.Dtos.Address
{
    public class AddressDto
    {
        public int AddressId { get; set; }
        /// <summary>
        /// Unlike the create and update bodies, the response carries ClientId and the timestamps.
        /// </summary>
        public int ClientId { get; set; }
        public string FullName { get; set; } = string.Empty;
        public string PhoneNumber { get; set; } = string.Empty;
        public int CountryId { get; set; }
        public string? CountryName { get; set; }
        public int StateId { get; set; }
        public string? StateName { get; set; }
        public int CityId { get; set; }
        public string? CityName { get; set; }
        public string StreetAddress { get; set; } = string.Empty;
        public string? Notes { get; set; }
        public bool IsDefault { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
