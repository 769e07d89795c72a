/*
 * Builds cart DTOs and responses from Cart entities together with price figures the caller
 * supplies as ReceiptItemValues and ReceiptValues; no amount is calculated here. Carts can also
 * become a Receipt holding one ReceiptItem per cart, and a CreateCartDto can become a new Cart.
 * The nested item is mapped through the injected IItemMapper, so ToCartDto also performs whatever
 * work that mapper does on each call.
 */
using System.Collections.Generic;
using System.Linq;
using api.Dtos.Cart;
using api.Dtos.Receipt;
using api.Interfaces;
using api.Models;

namespace api.Mappers
{
    public class CartMapper : ICartMapper
    {
        /// <summary>
        /// Used only by ToCartDto, to map the cart's Item.
        /// </summary>
        private readonly IItemMapper _itemMapper;
        public CartMapper(IItemMapper itemMapper)
        {
            _itemMapper = itemMapper;
        }
        /// <summary>
        /// cart.Item must be loaded because it is passed straight to the item mapper, with no
        /// quantity and no sell-below-zero flag. The null-forgiving operators do not stop a null
        /// ClientId or SessionId from reaching the DTO. Every price, discount and tax field is
        /// copied from receiptItemValues.
        /// </summary>
        public CartDto ToCartDto(Cart cart, ReceiptItemValues receiptItemValues)
        {
            return new CartDto
            {
                CartId = cart.CartId,
                ClientId = cart.ClientId!,
                SessionId = cart.SessionId!,
                UnitId = cart.UnitId,
                Quantity = cart.Quantity,
                AddedDate = cart.AddedDate,
                Item = _itemMapper.ToDto(cart.Item), // Call ToDto instance method

                // Values from receiptItemValues
                Price = receiptItemValues.Price,
                Total = receiptItemValues.Total,
                DiscountPer = receiptItemValues.DiscountPer,
                DiscountValue = receiptItemValues.DiscountValue,
                TaxPer = receiptItemValues.TaxPer,
                TaxValue = receiptItemValues.TaxValue,
                PriceWithDisc = receiptItemValues.PriceWithDisc,
                ValueWithDisc = receiptItemValues.ValueWithDisc,
                NetPrice = receiptItemValues.NetPrice,
                NetValue = receiptItemValues.NetValue,
                NetPriceWithTax = receiptItemValues.NetPriceWithTax,
                NetValueWithTax = receiptItemValues.NetValueWithTax
            };
        }

        /// <summary>
        /// Keeps the order of the input list; an empty list gives a Receipt whose ReceiptItems list
        /// is empty.
        /// </summary>
        public Receipt ToReceipt(List<Cart> carts)
        {
            return new Receipt
            {
                ReceiptItems = carts.Select(ToReceiptItem).ToList()
            };
        }

        /// <summary>
        /// Only Item and Quantity are carried over; UnitId, prices and the other cart fields are
        /// not set on the receipt item.
        /// </summary>
        public ReceiptItem ToReceiptItem(Cart cart)
        {
            return new ReceiptItem
            {
                Item = cart.Item,
                Quantity = cart.Quantity
            };
        }

        /// <summary>
        /// CartId and AddedDate are not set here and keep their defaults.
        /// </summary>
        public Cart ToCart(CreateCartDto cartDto)
        {
            return new Cart
            {
                ClientId = cartDto.ClientId,
                SessionId = cartDto.SessionId,
                UnitId = cartDto.UnitId,
                Quantity = cartDto.Quantity
            };
        }

        /// <summary>
        /// TotalDiscountValue is filled from TotalItemsDiscountValue, not from a field named
        /// TotalDiscountValue.
        /// </summary>
        public CartResponse ToCartResponse(List<CartDto> carts, ReceiptValues receiptValues)
        {
            return new CartResponse
            {
                TotalValue = receiptValues.TotalValue,
                TotalValueWithDisc = receiptValues.TotalValueWithDisc,
                TotalDiscountValue = receiptValues.TotalItemsDiscountValue,
                DiscountPer = receiptValues.DiscountPer,
                AddValue = receiptValues.AddValue,
                TotalTaxValue = receiptValues.TotalTaxValue,
                TotalNet = receiptValues.TotalNet,
                TotalNetWithTax = receiptValues.TotalNetWithTax,
                Carts = carts
            };
        }

        /// <summary>
        /// Carries the same totals as ToCartResponse but wraps the single updated cart instead of a
        /// list.
        /// </summary>
        public UpdateCartResponse ToUpdateDto(CartDto cartDto, ReceiptValues receiptValues)
        {
            return new UpdateCartResponse
            {
                TotalValue = receiptValues.TotalValue,
                TotalValueWithDisc = receiptValues.TotalValueWithDisc,
                TotalDiscountValue = receiptValues.TotalItemsDiscountValue,
                DiscountPer = receiptValues.DiscountPer,
                AddValue = receiptValues.AddValue,
                TotalTaxValue = receiptValues.TotalTaxValue,
                TotalNet = receiptValues.TotalNet,
                TotalNetWithTax = receiptValues.TotalNetWithTax,
                UpdatedCart = cartDto
            };
        }

        /// <summary>
        /// Echoes the identifying and quantity fields of the removed cart and leaves out all price
        /// values.
        /// </summary>
        public DeleteCartDto ToDeleteDto(Cart cart)
        {
            return new DeleteCartDto
            {
                CartId = cart.CartId,
                ClientId = cart.ClientId!,
                SessionId = cart.SessionId!,
                UnitId = cart.UnitId,
                Quantity = cart.Quantity,
                AddedDate = cart.AddedDate
            };
        }
    }
}
