/*
 * Declares a synchronous decimal price lookup for an Item given an optional default price id.
 */
using api.Models;

namespace api.Services
{
    public interface IItemPriceService
    {
        decimal GetItemPrice(Item item, int? defaultPriceId);
    }
}
