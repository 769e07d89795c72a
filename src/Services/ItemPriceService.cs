/*
 * Picks an item's selling price from its price levels. The current user's PriceId takes priority,
 * defaultPriceId is used only when the user has none, and OutPrice is the fallback.
 */
using api.Models;

namespace api.Services;

public class ItemPriceService : IItemPriceService
{

    private IUserContext _userContext;
    public ItemPriceService(IUserContext userContext)
    {
        _userContext = userContext;
    }

    public decimal GetItemPrice(Item item, int? defaultPriceId)
    {
        decimal itemPrice = item.OutPrice;
        int? priceId = _userContext.Current.PriceId;
        // For example, a user PriceId of null with defaultPriceId 3 gives priceId 3.
        if (priceId == null && defaultPriceId != null)
        {
            priceId = defaultPriceId;
        }
        if (priceId != null)
        {
            // Ids 2 to 8 select OutPrice2 to OutPrice8. Id 1, any other id, or a null price at the
            // chosen level keeps OutPrice. For example, priceId 5 with OutPrice5 null returns
            // OutPrice.
            switch (priceId)
            {
                case 2:
                    if (item.OutPrice2 != null)
                        itemPrice = (decimal)item.OutPrice2;
                    break;
                case 3:
                    if (item.OutPrice3 != null)
                        itemPrice = (decimal)item.OutPrice3;
                    break;
                case 4:
                    if (item.OutPrice4 != null)
                        itemPrice = (decimal)item.OutPrice4;
                    break;
                case 5:
                    if (item.OutPrice5 != null)
                        itemPrice = (decimal)item.OutPrice5;
                    break;
                case 6:
                    if (item.OutPrice6 != null)
                        itemPrice = (decimal)item.OutPrice6;
                    break;
                case 7:
                    if (item.OutPrice7 != null)
                        itemPrice = (decimal)item.OutPrice7;
                    break;
                case 8:
                    if (item.OutPrice8 != null)
                        itemPrice = (decimal)item.OutPrice8;
                    break;

                default:
                    break;
            }
        }

        return itemPrice;
    }
}
