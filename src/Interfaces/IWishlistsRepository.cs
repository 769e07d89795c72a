using api.Dtos.Wishlist;
using api.Models;
namespace api.Interfaces;

public interface IWishlistsRepository
{
    Task<List<WishlistDto>> GetClientWishlistItemsAsync(int? clientId = null, string? sessionId = null);
    Task<Models.Wishlist> AddWishlistItem(Models.Wishlist wishlist);
    Task<Models.Wishlist?> UpdateWishlistItemQuantityAsync(int wishlistId, decimal quantity);
    Task<Models.Wishlist?> RemoveWishlistItem(int wishlistId);
    Task ClearClientWishlistItems(int? clientId = null, string? sessionId = null);
}
