/*
 * Restricts a cart query to one owner, using the client id when present and otherwise the session
 * id.
 */
using System.Linq;
using api.Controllers;
using api.Dtos;
using api.Dtos.Cart;
using api.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace api.Extensions
{
    public static class CartQueryExtensions
    {
        public static IQueryable<Cart> FilterByClientOrSession(
            this IQueryable<Cart> query,
            int? clientId,
            string? sessionId
    )
        {
            // ClientId takes priority, so a session id is ignored whenever a client id is given.
            if (clientId != null)
            {
                return query.Where(c => c.ClientId == clientId);
            }
            else if (!string.IsNullOrEmpty(sessionId))
            {
                return query.Where(c => c.SessionId == sessionId);
            }
            return query.Where(c => false); // Return empty result if no valid identifier
        }
    }
}
