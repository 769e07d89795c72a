/*
 * Request body for adding a unit; JsonIgnore keeps ClientId and SessionId out of the JSON.
 */
using System.Text.Json.Serialization;

namespace api.Dtos.Wishlist
{
    public class CreateWishlistDto
    {
        [JsonIgnore]
        public int? ClientId { get; set; }
        [JsonIgnore]
        public string? SessionId { get; set; }
        public int UnitId { get; set; }
    }
}
