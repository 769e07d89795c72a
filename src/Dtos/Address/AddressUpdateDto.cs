/*
 * Fields a client may change on an address. The body has neither the address id nor ClientId, so
 * neither can be changed through it.
 */
namespace api.Dtos.Address
{
    public class AddressUpdateDto
    {
        public int CountryId { get; set; }
        public int StateId { get; set; }
        public int CityId { get; set; }
        public string FullName { get; set; } = string.Empty;
        public string PhoneNumber { get; set; } = string.Empty;
        public string StreetAddress { get; set; } = string.Empty;
        public string? Notes { get; set; }
        public bool IsDefault { get; set; }
    }
}
