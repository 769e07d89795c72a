/*
 * Exposes the signed-in shopper's cart under the GuestOrCustomer policy. Every action reads the
 * name-identifier and role claims and turns them into an owner key. A Customer's identifier is
 * parsed as an integer client id, a Guest's identifier is kept as a session id, and any other role
 * leaves both null. That pair is passed to the carts repository, or written into the incoming DTO
 * before the mapper builds a cart entity. The owner therefore always comes from the token, never
 * from ids in the request body.
 */
using api.Dtos.Cart;
using api.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;

namespace api.Controllers
{
    [ApiController]
    [Route("api/carts")]
    [Authorize(Policy = "GuestOrCustomer")] // Require role-based authorization
    public class CartsController : ControllerBase
    {
        /// <summary>
        /// Does the cart reads and writes; the controller only resolves the owner and turns
        /// repository results into HTTP responses.
        /// </summary>
        private readonly ICartsRepository _cartsRepository;
        private readonly ICartMapper _cartMapper;

        public CartsController(ICartsRepository cartsRepository, ICartMapper cartMapper)
        {
            _cartsRepository = cartsRepository;
            _cartMapper = cartMapper;
        }

        [HttpGet]
        public async Task<ActionResult<List<CartDto>>> GetClientCartItemsAsync()
        {
            string? userIdentifier =
                User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
            string? role =
                User.FindFirst(System.Security.Claims.ClaimTypes.Role)?.Value;

            int? clientId = null;
            string? sessionId = null;

            // At most one of clientId and sessionId is set. A Customer token must carry a numeric
            // identifier, because int.Parse throws on null or non-integer text.
            if (role == "Customer")
            {
                clientId = int.Parse(userIdentifier);
            }
            else if (role == "Guest")
            {
                sessionId = userIdentifier;
            }

            // Fetch cart items for the authenticated user
            var cartItems = await _cartsRepository.GetClientCartItemsAsync(clientId, sessionId);
            return Ok(cartItems);
        }

        [HttpPost]
        public async Task<ActionResult<CartDto>> AddCartItem(
            [FromBody] CreateCartDto createCartDto
        )
        {
            // Retrieve user identifier and role from the token
            string? userIdentifier =
                User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
            string? role =
                User.FindFirst(System.Security.Claims.ClaimTypes.Role)?.Value;

            int? clientId = null;
            string? sessionId = null;

            if (role == "Customer")
            {
                clientId = int.Parse(userIdentifier);
            }
            else if (role == "Guest")
            {
                sessionId = userIdentifier;
            }

            // Overwrites any owner values the client put in the body with the token-derived ones
            // before mapping, so the new cart row is attached to the caller.
            createCartDto.ClientId = clientId;
            createCartDto.SessionId = sessionId;
            // Add cart item for the authenticated user
            var cart = _cartMapper.ToCart(createCartDto);
            var addedCartItem = await _cartsRepository.AddCartItem(cart);
            // The repository signals a rejected add with null, which is reported to the client as
            // a stock shortfall.
            if (addedCartItem == null)
            {
                return BadRequest("Item quantity exceeds available stock.");
            }
            // Returning the DTO directly uses ActionResult<T>'s implicit conversion, which
            // produces a 200 response carrying the added item.
            return addedCartItem;
        }

        [HttpPost("can-add-item")]
        public async Task<ActionResult<CheckCanAddItemDto>> CheckCanAddItem(
            [FromBody] CreateCartDto createCartDto
        )
        {
            // Retrieve user identifier and role from the token
            string? userIdentifier =
                User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
            string? role =
                User.FindFirst(System.Security.Claims.ClaimTypes.Role)?.Value;

            int? clientId = null;
            string? sessionId = null;

            if (role == "Customer")
            {
                clientId = int.Parse(userIdentifier);
            }
            else if (role == "Guest")
            {
                sessionId = userIdentifier;
            }

            createCartDto.ClientId = clientId;
            createCartDto.SessionId = sessionId;

            var cart = _cartMapper.ToCart(createCartDto);
            // Uses the same owner overwrite and mapping as AddCartItem but calls CheckCanAddItem.
            // Its Status chooses between 400 and 200, and the full result object is sent as the
            // body in both cases.
            var canAdd = await _cartsRepository.CheckCanAddItem(cart);
            if (!canAdd.Status)
            {
                return BadRequest(canAdd);
            }

            return Ok(canAdd);
        }

        [HttpPut("{cartId}")]
        public async Task<ActionResult<UpdateCartResponse>> UpdateCartItemQuantity(
            int cartId,
            [FromBody] UpdateCartDto updateCartDto
        )
        {
            // Quantity is checked before any claim lookup. Zero or negative values get error Code
            // 1, which tells them apart from the stock failure reported with Code 2 below.
            if (updateCartDto.Quantity <= 0)
            {
                return BadRequest(new { Code = 1, Error = "Invalid quantity." });
            }

            string? userIdentifier =
                User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
            string? role =
                User.FindFirst(System.Security.Claims.ClaimTypes.Role)?.Value;

            int? clientId = null;
            string? sessionId = null;

            if (role == "Customer")
            {
                clientId = int.Parse(userIdentifier);
            }
            else if (role == "Guest")
            {
                sessionId = userIdentifier;
            }

            decimal quantity = updateCartDto.Quantity;
            // The route cartId is sent together with both owner keys, so the repository receives
            // the caller's identity along with the item id.
            var updatedCartItem = await _cartsRepository.UpdateCartItemQuantityAsync(
                cartId,
                quantity,
                clientId,
                sessionId
            );
            // A null result from the repository is answered with Code 2, a stock shortfall.
            if (updatedCartItem == null)
            {
                return BadRequest(
                    new { Code = 2, Error = "Item quantity exceeds available stock." }
                );
            }

            return Ok(updatedCartItem);
        }

        [HttpDelete("clear")]
        public async Task<IActionResult> ClearClientCart()
        {
            // Retrieve user identifier and role from the token
            string? userIdentifier =
                User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
            string? role =
                User.FindFirst(System.Security.Claims.ClaimTypes.Role)?.Value;

            int? clientId = null;
            string? sessionId = null;

            if (role == "Customer")
            {
                clientId = int.Parse(userIdentifier);
            }
            else if (role == "Guest")
            {
                sessionId = userIdentifier;
            }
            // The repository call's result is not inspected, so the same success message is
            // returned whatever was cleared, including when the cart was already empty.
            await _cartsRepository.ClearClientCart(clientId, sessionId);
            return Ok("Cart cleared successfully.");
        }

        [HttpDelete("{cartId}")]
        public async Task<IActionResult> RemoveCartItem(int cartId)
        {
            string? userIdentifier =
                User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
            string? role =
                User.FindFirst(System.Security.Claims.ClaimTypes.Role)?.Value;

            int? clientId = null;
            string? sessionId = null;

            if (role == "Customer")
            {
                clientId = int.Parse(userIdentifier);
            }
            else if (role == "Guest")
            {
                sessionId = userIdentifier;
            }

            var removedCartItem = await _cartsRepository.RemoveCartItem(cartId, clientId, sessionId);
            // A null result from the repository becomes 404; otherwise the removed item is echoed
            // back with 200.
            if (removedCartItem == null)
            {
                return NotFound("Cart item not found.");
            }
            return Ok(removedCartItem);
        }
    }
}
