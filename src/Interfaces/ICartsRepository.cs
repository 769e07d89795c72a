/*
 * Contract for a cart owned by either a customer id or a guest session id, both optional in each
 * owner-scoped method. TransferGuestCartToUser is the only member that takes both keys, a required
 * session id and a client id.
 */
using api.Dtos.Cart;
using api.Models;

namespace api.Interfaces;

public interface ICartsRepository
{
    Task<CartResponse> GetClientCartItemsAsync(int? clientId = null, string? sessionId = null);
    Task<CartDto> AddCartItem(Cart cartItem);
    Task<CheckCanAddItemDto> CheckCanAddItem(Cart cartItem);
    Task<UpdateCartResponse?> UpdateCartItemQuantityAsync(int cartId, decimal quantity, int? clientId = null, string? sessionId = null);
    Task<DeleteCartDto?> RemoveCartItem(int cartId, int? clientId = null, string? sessionId = null);
    Task ClearClientCart(int? clientId = null, string? sessionId = null);
    Task TransferGuestCartToUser(string sessionId, int clientId);
}
