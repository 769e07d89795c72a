/*
 * Cart line data, including who owns it and when it was added.
 */
namespace api.Dtos.Cart
{
    public class DeleteCartDto
    {
        public int CartId { get; set; }
        public int? ClientId { get; set; }
        public string? SessionId { get; set; }
        public int UnitId { get; set; }
        public decimal Quantity { get; set; }
        /// <summary>
        /// Defaults to local time when the object is constructed.
        /// </summary>
        public DateTime AddedDate { get; set; } = System.DateTime.Now;
    }
}
