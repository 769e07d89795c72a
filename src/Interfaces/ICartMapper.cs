/*
 * Contract for converting between cart entities, receipts and cart response DTOs; cart DTOs and
 * responses combine cart data with receipt values computed separately.
 */
using api.Dtos.Cart;
using api.Dtos.Receipt;
using api.Models;

namespace api.Interfaces;

public interface ICartMapper
{
    Cart ToCart(CreateCartDto cartDto);
    ReceiptItem ToReceiptItem(Cart cart);
    Receipt ToReceipt(List<Cart> carts);
    CartDto ToCartDto(Cart cart, ReceiptItemValues receiptItemValues);
    CartResponse ToCartResponse(List<CartDto> cartDtos, ReceiptValues receiptValues);
    UpdateCartResponse ToUpdateDto(CartDto cartDto, ReceiptValues receiptValues);
    DeleteCartDto ToDeleteDto(Cart cart);
}
