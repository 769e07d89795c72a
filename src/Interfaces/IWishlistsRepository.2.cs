using api.Dtos.Wishlist;
using api.Models;

namespace api.Interfaces
{
    public interface IWishlistsRepository
    {
        /// <summary>
        /// The owner is given either as a client id or as a guest session id.
        /// </summary>
        Task<List<WishlistDto>> GetClientWishlistItemsAsync(int? clientId = null, string? sessionId = null);
        Task<Wishlist> AddWishlistItem(Wishlist cartItem);
        Task<Wishlist?> RemoveWishlistItem(int cartId);
        Task ClearClientWishlistItems(int? clientId = null, string? sessionId = null);
        /// <summary>
        /// Moves a guest's items into a client's wishlist by session id.
        /// </summary>
        Task TransferGuestWishlistToUser(string sessionId, int clientId);
    }
}
