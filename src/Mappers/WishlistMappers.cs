/*
 * Maps wishlist entries between create requests, entities and DTOs. The outgoing DTO embeds an
 * item DTO that the caller builds separately.
 */
using api.Dtos.Item;
using api.Dtos.Wishlist;
using api.Helpers;
using api.Models;

namespace api.Mappers
{
    public static class WishlistMappers
    {
        /// <summary>
        /// WishlistId and AddedDate are not set here, so they keep their defaults until the store
        /// fills them.
        /// </summary>
        public static Wishlist ToWishlist(this CreateWishlistDto wishlistDto)
        {
            return new Wishlist
            {
                ClientId = wishlistDto.ClientId,
                SessionId = wishlistDto.SessionId,
                UnitId = wishlistDto.UnitId
            };
        }
        
         /// <summary>
         /// itemDto is attached as given; this method does not derive it from UnitId.
         /// </summary>
         public static WishlistDto ToDto(this Wishlist wishlist, ItemDto itemDto)
        {
            return new WishlistDto
            {
                WishlistId = wishlist.WishlistId,
                ClientId = wishlist.ClientId,
                SessionId = wishlist.SessionId,
                UnitId = wishlist.UnitId,
                AddedDate = wishlist.AddedDate,
                Item = itemDto
            };
        }
    }
}
