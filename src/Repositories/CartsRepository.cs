/*
 * Manages shopping cart lines for either a signed-in client or a guest session, with every query
 * scoped through FilterByClientOrSession. Adding or updating a line checks stock through the items
 * repository and the unit's MaxQty before saving. After a change the owner's whole cart is
 * reloaded and receipt totals are computed for it first. Those totals are then passed in when
 * computing the values of each single line. Guest lines are moved to a client by replaying them
 * through AddCartItem.
 */
using api.Dtos.Cart;
using api.Dtos.Receipt;
using api.Extensions;
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories;

public class CartsRepository : ICartsRepository
{
    private readonly AppDbContext _context;
    private readonly ISettingService _settingService;
    private readonly IReceiptService _receiptService;
    private readonly ICartMapper _cartMapper;
    private readonly IItemsRepository _itemsRepository;


    public CartsRepository(AppDbContext context, ISettingService settingService, IReceiptService receiptService, ICartMapper cartMapper, IItemsRepository itemsRepository)
    {
        _context = context;
        _settingService = settingService;
        _receiptService = receiptService;
        _cartMapper = cartMapper;
        _itemsRepository = itemsRepository;
    }

    /// <summary>
    /// Loads the owner's lines with item unit and type details and computes totals for the whole
    /// cart once. Those totals are then fed into each line's own calculation.
    /// </summary>
    public async Task<CartResponse> GetClientCartItemsAsync(int? clientId = null, string? sessionId = null)
    {
        var carts = await _context.Carts.AsQueryable().FilterByClientOrSession(clientId, sessionId)
        .Include(c => c.Item)
            .ThenInclude(i => i.UnitDetails)
        .Include(c => c.Item)
            .ThenInclude(i => i.TypeDetails)
        .ToListAsync();

        var receiptValues = await _receiptService.CalcReceiptValues(_cartMapper.ToReceipt(carts));

        var cartDtos = new List<CartDto>();

        foreach (var cart in carts)
        {
            var receiptItemValues = await _receiptService.CalcReceiptItemValues(_cartMapper.ToReceiptItem(cart), receiptValues);

            var cartDto = _cartMapper.ToCartDto(cart, receiptItemValues);
            cartDtos.Add(cartDto);
        }

        return _cartMapper.ToCartResponse(cartDtos, receiptValues);
    }

    /// <summary>
    /// Returns null when stock is short, the stock check knows no such item, or MaxQty would be
    /// exceeded. Both checks use the quantity already in the cart plus the new one: with 2 in the
    /// cart and 3 added, stock is checked for 5 and 5 is compared to MaxQty.
    /// </summary>
    public async Task<CartDto> AddCartItem(Cart cartItem)
    {
        var existingCartItem = await _context.Carts
            .AsQueryable()
            .FilterByClientOrSession(cartItem.ClientId, cartItem.SessionId)
            .FirstOrDefaultAsync(c => c.UnitId == cartItem.UnitId);

        // item with the given unit id
        var item = await _context.Items
        .Include(i => i.UnitDetails)
        .FirstOrDefaultAsync(i => i.UnitId == cartItem.UnitId)!;

        // checking in stock
        var requiredQuantity = (cartItem.Quantity + (existingCartItem?.Quantity ?? 0));

        bool? checkItem = await _itemsRepository.CheckItemInStock(cartItem.UnitId, requiredQuantity);

        if ((checkItem is null or false))
        {
            return null; // not in stock
        }

        // checking max quantity
        if (item?.UnitDetails?.MaxQty is not null)
        {
            var maxQty = item.UnitDetails.MaxQty;

            if ((existingCartItem is null && cartItem.Quantity > maxQty) || (existingCartItem is not null && existingCartItem.Quantity + cartItem.Quantity > maxQty))
            {
                return null; // maxQty exceeded
            } 
        }
        

        // Only an explicit false keeps a separate line for the same unit; true or a missing
        // setting merges the quantities into the existing line.
        var sumItemInCart = await _settingService.GetBoolAsync("sum_item_in_cart");

        if (existingCartItem is not null && sumItemInCart != false) // if item is already exist in the cart and sum_item_in_cart option is enabled or null
        {
            existingCartItem.Quantity = existingCartItem.Quantity + cartItem.Quantity;
            _context.Carts.Update(existingCartItem);
            // Pointing cartItem at the merged row makes the reload below fetch that row's CartId.
            cartItem = existingCartItem;
        }
        else
        {
            await _context.Carts.AddAsync(cartItem);
        }

        await _context.SaveChangesAsync();

        var addedCartItem = await _context.Carts
            .Include(c => c.Item)
            .FirstOrDefaultAsync(c => c.CartId == cartItem.CartId);

        // Totals are recomputed over the owner's whole cart after saving, so the returned line
        // reflects the new quantity.
        var carts = await _context.Carts
            .AsQueryable()
            .Include(c => c.Item)
            .FilterByClientOrSession(addedCartItem!.ClientId, addedCartItem.SessionId)
            .ToListAsync();

        var receiptValues = await _receiptService.CalcReceiptValues(_cartMapper.ToReceipt(carts));

        var receiptItemValues = await _receiptService.CalcReceiptItemValues(_cartMapper.ToReceiptItem(addedCartItem), receiptValues);

        return _cartMapper.ToCartDto(addedCartItem!, receiptItemValues);
    }


    /// <summary>
    /// Runs the same stock and MaxQty checks as AddCartItem without changing anything, and turns
    /// each outcome into a message. A null stock result means the item was not found, and false
    /// means too little stock.
    /// </summary>
    public async Task<CheckCanAddItemDto> CheckCanAddItem(Cart cartItem)
    {
        var existingCartItem = await _context.Carts
            .AsQueryable()
            .FilterByClientOrSession(cartItem.ClientId, cartItem.SessionId)
            .Include(c => c.Item)
                .ThenInclude(i => i.UnitDetails)
            .FirstOrDefaultAsync(c => c.UnitId == cartItem.UnitId);

        // checking in stock
        var requiredQuantity = (cartItem.Quantity + (existingCartItem?.Quantity ?? 0));

        bool? checkItem = await _itemsRepository.CheckItemInStock(cartItem.UnitId, requiredQuantity);

        if (checkItem is null)
        {
            return new CheckCanAddItemDto
            {
                Status = false,
                Message = "Item not found."
            };
        }

        if ((checkItem is true))
        {

            // checking max quantity
            var unitDetails = existingCartItem?.Item?.UnitDetails ?? await _context.UnitsDetails.FirstOrDefaultAsync(u => u.UnitId == cartItem.UnitId);
            if (unitDetails?.MaxQty is not null)
            {
                var maxQty = unitDetails.MaxQty;
                if ((existingCartItem is null && cartItem.Quantity > maxQty) || (existingCartItem is not null && existingCartItem.Quantity + cartItem.Quantity > maxQty))
                {
                    return new CheckCanAddItemDto
                    {
                        Status = false,
                        Message = $"Cannot add more than {maxQty} of this item."
                    }; // maxQty exceeded
                }
            }

            return new CheckCanAddItemDto
            {
                Status = true,
                Message = "Item can be added."
            };
        }

        return new CheckCanAddItemDto
        {
            Status = false,
            Message = "Not enough stock available."
        }; // not in stock
    }

    /// <summary>
    /// Sets the quantity outright instead of adding to it, so stock and MaxQty are checked against
    /// the new value alone. Returns null when the line is not found for this owner, stock is short,
    /// or MaxQty is exceeded. A line of another owner counts as not found.
    /// </summary>
    public async Task<UpdateCartResponse> UpdateCartItemQuantityAsync(int cartId, decimal quantity, int? clientId = null, string? sessionId = null)
    {

        // getting the cart item of this owner
        var existingCartItem = await _context.Carts
            .AsQueryable()
            .FilterByClientOrSession(clientId, sessionId)
            .Include(c => c.Item)
                .ThenInclude(i => i.UnitDetails)
            .FirstOrDefaultAsync(c => c.CartId == cartId);

        if (existingCartItem == null)
        {
            return null;
        }

        if ((await _itemsRepository.CheckItemInStock(existingCartItem.UnitId, quantity)) is false or null)
        {
            return null; // not in stock
        }

        if (existingCartItem.Item?.UnitDetails?.MaxQty is not null)
        {
            var maxQty = existingCartItem.Item.UnitDetails?.MaxQty;

            if (quantity > maxQty)
            {
                return null; // maxQty exceeded
            }
        }

        existingCartItem.Quantity = quantity;
        _context.Carts.Update(existingCartItem);
        await _context.SaveChangesAsync();

        var carts = await _context.Carts
            .AsQueryable()
            .Include(c => c.Item)
            .FilterByClientOrSession(existingCartItem.ClientId, existingCartItem.SessionId)
            .ToListAsync();

        var receiptValues = await _receiptService.CalcReceiptValues(_cartMapper.ToReceipt(carts));

        var receiptItemValues = await _receiptService.CalcReceiptItemValues(_cartMapper.ToReceiptItem(existingCartItem), receiptValues);

        var cartDto = _cartMapper.ToCartDto(existingCartItem, receiptItemValues);

        // The response pairs the updated line with the totals of the whole cart.
        return _cartMapper.ToUpdateDto(cartDto, receiptValues);
    }

    /// <summary>
    /// Deletes every line of the given owner in one save; an empty cart saves nothing.
    /// </summary>
    public async Task ClearClientCart(int? clientId = null, string? sessionId = null)
    {
        var cartItems = await _context.Carts
            .AsQueryable()
            .FilterByClientOrSession(clientId, sessionId)
            .ToListAsync();

        _context.Carts.RemoveRange(cartItems);
        await _context.SaveChangesAsync();
    }


    /// <summary>
    /// The owner filter means a cart id that belongs to someone else is reported as not found
    /// (null) rather than removed.
    /// </summary>
    public async Task<DeleteCartDto> RemoveCartItem(int cartId, int? clientId = null, string? sessionId = null)
    {
        var cartItem = await _context.Carts
                .AsQueryable()
                .FilterByClientOrSession(clientId, sessionId)
                .FirstOrDefaultAsync(c => c.CartId == cartId);

        if (cartItem == null)
        {
            return null; //cart not found
        }

        _context.Carts.Remove(cartItem);
        await _context.SaveChangesAsync();

        return _cartMapper.ToDeleteDto(cartItem);
    }

    /// <summary>
    /// Only lines with this session and no client are moved. Each goes through AddCartItem under
    /// the client, so it merges with the client's existing line for that unit and passes the stock
    /// and MaxQty checks. The guest line is removed whether or not AddCartItem returned a line.
    /// </summary>
    public async Task TransferGuestCartToUser(string sessionId, int clientId)
    {
        var guestCarts = await _context.Carts
            .Where(c => c.SessionId == sessionId && c.ClientId == null)
            .ToListAsync();

        foreach (var item in guestCarts)
        {
            var cartDto = new CreateCartDto
            {
                UnitId = item.UnitId,
                Quantity = item.Quantity,
                SessionId = null,
                ClientId = clientId
            };

            await AddCartItem(_cartMapper.ToCart(cartDto));
            // AddCartItem saves on each call, so this removal is written by the next iteration's
            // save; the last one is written by the save after the loop.
            _context.Carts.Remove(item);
        }

        await _context.SaveChangesAsync();
    }


}
