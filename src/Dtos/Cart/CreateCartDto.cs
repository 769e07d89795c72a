/*
 * Cart line input of a unit and a decimal quantity.
 */
using System.Text.Json.Serialization;

namespace api.Dtos.Cart
{
    public class CreateCartDto
    {
        /// <summary>
        /// ClientId and SessionId are skipped by System.Text.Json, so any value comes from code,
        /// not the request body.
        /// </summary>
        [JsonIgnore]
        public int? ClientId { get; set; }

        [JsonIgnore]
        public string? SessionId { get; set; }
        public int UnitId { get; set; }
        public decimal Quantity { get; set; }
    }
}
