/*
 * Wishlist endpoints for guests and customers under api/wishlists. Every action first resolves the
 * caller from token claims: a Customer role yields a numeric client id, a Guest role yields the
 * identifier string as a session id, so at most one of the two is set. Both values then go to
 * IWishlistsRepository, which works on that owner's items; adding also stamps them onto the new
 * item before mapping.
 */
using api.Dtos.Wishlist;
using api.Interfaces;
using api.Mappers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers;

[ApiController]
[Route("api/wishlists")]
[Authorize(Policy = "GuestOrCustomer")]
public class WishlistsController : ControllerBase
{
    private readonly IWishlistsRepository _wishlistsRepository;

    public WishlistsController(IWishlistsRepository wishlistsRepository)
    {
        _wishlistsRepository = wishlistsRepository;

    }

    [HttpGet]
    public async Task<ActionResult<List<WishlistDto>>> GetClientWishlistItems()
    {

        // These URIs are the full names of ClaimTypes.NameIdentifier and ClaimTypes.Role;
        // FindFirst takes only the first matching claim, and ?.Value gives null when it is absent.
        var claimsValue = User.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value;
        var role = User.FindFirst("http://schemas.microsoft.com/ws/2008/06/identity/claims/role")?.Value;

        int? clientId = null;
        string? sessionId = null;

        // Any other role, or none, leaves both clientId and sessionId null for the repository
        // call.
        if (role == "Customer")
        {
            // int.Parse needs a numeric identifier: "42" gives 42, while "abc" throws
            // FormatException and a missing claim throws ArgumentNullException.
            clientId = int.Parse(claimsValue);
        }
        else if (role == "Guest")
        {
            sessionId = claimsValue;
        }

        var items = await _wishlistsRepository.GetClientWishlistItemsAsync(clientId, sessionId);
        return Ok(items);
    }

    [HttpPost]
    public async Task<ActionResult<Models.Wishlist>> AddWishlistItem([FromBody] CreateWishlistDto createWishlistDto)
    {
        var claimsValue = User.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value;
        var role = User.FindFirst("http://schemas.microsoft.com/ws/2008/06/identity/claims/role")?.Value;

        int? clientId = null;
        string? sessionId = null;

        if (role == "Customer")
        {
            clientId = int.Parse(claimsValue);
        }
        else if (role == "Guest")
        {
            sessionId = claimsValue;
        }
        // Overwriting both ids means owner values sent in the request body are ignored; ownership
        // comes only from the token.
        createWishlistDto.ClientId = clientId;
        createWishlistDto.SessionId = sessionId;
        var wishlist = WishlistMappers.ToWishlist(createWishlistDto);
        return await _wishlistsRepository.AddWishlistItem(wishlist);
    }

    [HttpDelete("clear")]
    public async Task<IActionResult> ClearClientWishlist()
    {
        var claimsValue = User.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value;
        var role = User.FindFirst("http://schemas.microsoft.com/ws/2008/06/identity/claims/role")?.Value;

        int? clientId = null;
        string? sessionId = null;

        if (role == "Customer")
        {
            clientId = int.Parse(claimsValue);
        }
        else if (role == "Guest")
        {
            sessionId = claimsValue;
        }

        // The same success message is returned whatever the repository did, as long as it did not
        // throw.
        await _wishlistsRepository.ClearClientWishlistItems(clientId, sessionId);
        return Ok("Wishlist cleared successfully.");
    }

    [HttpDelete("{wishlistId}")]
    public async Task<IActionResult> RemoveWishlistItem(int wishlistId)
    {
        var claimsValue = User.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value;
        var role = User.FindFirst("http://schemas.microsoft.com/ws/2008/06/identity/claims/role")?.Value;

        int? clientId = null;
        string? sessionId = null;

        if (role == "Customer")
        {
            clientId = int.Parse(claimsValue);
        }
        else if (role == "Guest")
        {
            sessionId = claimsValue;
        }

        // Both owner keys travel with the id; a null result becomes 404 with a message.
        var wishlist = await _wishlistsRepository.RemoveWishlistItem(wishlistId, clientId, sessionId);
        if (wishlist is null)
        {
            return NotFound("Wishlist item not found.");
        }
        return Ok(wishlist);
    }
}
