/*
 * Restricts a wishlist query to one owner, preferring the client id over the session id.
 */
using System.Linq;
using api.Controllers;
using api.Dtos;
using api.Dtos.Wishlist;
using api.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace api.Extensions
{
    public static class WishlistQueryExtensions
    {
        public static IQueryable<Wishlist> FilterByClientOrSession(
            this IQueryable<Wishlist> query,
            int? clientId,
            string? sessionId
    )
        {
            if (clientId != null)
            {
                return query.Where(c => c.ClientId == clientId);
            }
            else if (!string.IsNullOrEmpty(sessionId))
            {
                return query.Where(c => c.SessionId == sessionId);
            }
            // With neither identifier, returns a query that matches no rows rather than every
            // wishlist.
            return query.Where(c => false);
        }
    }
}
