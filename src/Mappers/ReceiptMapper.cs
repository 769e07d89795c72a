/*
 * Turns a cart entry into a receipt line, carrying over its item and quantity unchanged.
 */
using api.Dtos.Receipt;
using api.Models;

namespace api.Mappers;

public static class ReceiptMapper
{

    public static  ReceiptItem ToReceiptItem(this Cart cart)
    {
        return new ReceiptItem
        {
            Item = cart.Item,
            Quantity = cart.Quantity
        };
    }

}
