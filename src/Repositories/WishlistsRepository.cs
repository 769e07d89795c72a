/*
 * Manages wishlist rows for either a signed-in client or a guest session, using
 * FilterByClientOrSession to limit each query to the given owner. Adding skips a unit already on
 * the owner's list. Removing and clearing work only on rows that pass the owner filter.
 * TransferGuestWishlistToUser moves a guest's rows to a client through AddWishlistItem, so units
 * the client already has are not added twice.
 */
using api.Dtos.Wishlist;
using api.Extensions;
using api.Interfaces;
using api.Mappers;
using api.Models;
using api.Services;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories
{
    public class WishlistsRepository : IWishlistsRepository
    {
        private readonly AppDbContext _context;
        private readonly IImagesService _imagesService;
        private readonly IItemMapper _itemMapper;

        public WishlistsRepository(AppDbContext context, IImagesService imagesService, IItemMapper itemMapper)
        {
            _imagesService = imagesService;
            _context = context;
            _itemMapper = itemMapper;
        }

        public async Task<List<WishlistDto>> GetClientWishlistItemsAsync(int? clientId = null, string? sessionId = null)
        {
            // Item is included because the item mapper needs it to build each DTO.
            var wishlistItems = await _context.Wishlists.AsQueryable().FilterByClientOrSession(clientId: clientId, sessionId: sessionId).Include(c => c.Item).ToListAsync();

            return wishlistItems.Select(w => w.ToDto(itemDto: _itemMapper.ToDto(item: w.Item))).ToList();
        }

        public async Task<Wishlist> AddWishlistItem(Wishlist wishlistItem)
        {
            // A row for the same UnitId that passes the same owner filter counts as a duplicate.
            var wishlist = await _context.Wishlists.AsQueryable().FilterByClientOrSession(wishlistItem.ClientId, wishlistItem.SessionId).FirstOrDefaultAsync(c => c.UnitId == wishlistItem.UnitId);
            if (wishlist != null)
                return wishlist;

            await _context.Wishlists.AddAsync(wishlistItem);
            await _context.SaveChangesAsync();
            return wishlistItem;
        }

        public async Task<Wishlist?> RemoveWishlistItem(int wishlistId, int? clientId = null, string? sessionId = null)
        {
            // The row is found only if it also passes the owner filter, so an id owned by someone
            // else gives null.
            var wishlistItem = await _context.Wishlists.AsQueryable().FilterByClientOrSession(clientId, sessionId).FirstOrDefaultAsync(c => c.WishlistId == wishlistId);

            if (wishlistItem == null)
            {
                return null;
            }

            _context.Wishlists.Remove(wishlistItem);
            await _context.SaveChangesAsync();
            return wishlistItem;
        }

        public async Task ClearClientWishlistItems(int? clientId = null, string? sessionId = null)
        {
            var itemsToRemove = await _context.Wishlists
                .AsQueryable()
                .FilterByClientOrSession(clientId: clientId, sessionId: sessionId)
                .ToListAsync();

            // All matching rows are removed with one save. An empty list makes the save a no-op.
            _context.Wishlists.RemoveRange(itemsToRemove);
            await _context.SaveChangesAsync();
        }

        public async Task TransferGuestWishlistToUser(string sessionId, int clientId)
        {
            // Only guest rows are taken: the session matches and no client is set.
            var guestItems = await _context.Wishlists
        .Where(c => c.SessionId == sessionId && c.ClientId == null)
        .ToListAsync();

            foreach (var item in guestItems)
            {
                var newModel = new CreateWishlistDto
                {
                    UnitId = item.UnitId,
                    ClientId = clientId,
                    SessionId = null
                };

                // AddWishlistItem saves right away, which also commits any guest rows removed
                // earlier in the loop. Example: the guest has units 5 and 7 and the client already
                // has 5, so only 7 is added.
                await AddWishlistItem(newModel.ToWishlist());

                // The guest row is removed whether or not a new row was added.
                _context.Wishlists.Remove(item);
            }

            // Commits the removal of the last guest row, which no AddWishlistItem save came after.
            await _context.SaveChangesAsync();
        }
    }
}
