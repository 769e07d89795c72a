/*
 * Wishlist contract where reads and removals take an optional client id or guest session id, while
 * an added Wishlist carries its owner itself.
 */
using api.Dtos.Wishlist;
using api.Models;
namespace api.Interfaces;

public partial interface IWishlistsRepository
{
    Task<List<WishlistDto>> GetClientWishlistItemsAsync(int? clientId = null, string? sessionId = null);
    Task<Models.Wishlist> AddWishlistItem(Models.Wishlist wishlist);
    Task<Models.Wishlist?> RemoveWishlistItem(int wishlistId, int? clientId = null, string? sessionId = null);
}
