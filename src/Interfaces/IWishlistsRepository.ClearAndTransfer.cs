/*
 * Extends the partial interface with clearing wishlist items by an optional client id or session
 * id, and moving a session's wishlist to a client.
 */
using api.Dtos.Wishlist;
using api.Models;

namespace api.Interfaces
{
    public partial interface IWishlistsRepository
    {
        Task ClearClientWishlistItems(int? clientId = null, string? sessionId = null);
        Task TransferGuestWishlistToUser(string sessionId, int clientId);
    }
}
