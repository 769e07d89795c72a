/*
 * Returns a wishlist entry with its owner identifiers and item; AddedDate defaults to local server
 * time when it is not set.
 */
using api.Dtos.Item;

namespace api.Dtos.Wishlist
{
    public class WishlistDto
    {
        public int WishlistId { get; set; }
        public int? ClientId { get; set; }
        public string? SessionId { get; set; }
        public int UnitId { get; set; }
        public DateTime AddedDate { get; set; } = DateTime.Now;
        public ItemDto Item { get; set; }


    }
}
