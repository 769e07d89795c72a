/*
 * Plain data holders for a shopping cart, with no logic of their own. CartDto describes one cart
 * line: the unit, quantity, nested item details and a set of price, discount, tax and net figures.
 * CartResponse wraps a list of these lines together with cart-wide totals. Nothing here derives
 * one figure from another, so the code that fills these objects must keep them consistent.
 */
using api.Dtos.Item;

namespace api.Dtos.Cart
{
    public class CartDto
    {
        public int CartId { get; set; }
        public int? ClientId { get; set; }   // User-specific cart
        public string SessionId { get; set; } // Guest user's cart
        public int UnitId { get; set; }
        public decimal Quantity { get; set; }
        public ItemDto Item { get; set; }  // Details of the item in the cart
        public decimal Price { get; set; }
        public decimal Total { get; set; }
        public decimal DiscountPer { get; set; }
        public decimal DiscountValue { get; set; }
        public decimal TaxPer { get; set; }
        public decimal TaxValue { get; set; }
        public decimal PriceWithDisc { get; set; }
        public decimal PriceWithDiscAndTax { get; set; }
        public decimal ValueWithDisc { get; set; }
        public decimal ValueWithDiscAndTax { get; set; }
        public decimal NetPrice { get; set; }
        public decimal NetValue { get; set; }
        public decimal NetPriceWithTax { get; set; }
        public decimal NetValueWithTax { get; set; }
        /// <summary>
        /// Defaults to local server time (DateTime.Now, not UTC) when the object is constructed,
        /// and keeps that value unless it is assigned.
        /// </summary>
        public DateTime AddedDate { get; set; } = DateTime.Now;
    }

    public class CartResponse
    {
        public decimal TotalValue { get; set; } = 0;
        public decimal TotalValueWithDisc { get; set; } = 0;
        public decimal TotalDiscountValue { get; set; } = 0;
        public decimal DiscountPer { get; set; } = 0;
        public decimal AddValue { get; set; } = 0;
        public decimal TotalTaxValue { get; set; } = 0;
        public decimal TotalNet { get; set; } = 0;
        public decimal TotalNetWithTax { get; set; } = 0;
        /// <summary>
        /// Starts as an empty list, so an empty cart serializes as [] rather than null.
        /// </summary>
        public List<CartDto> Carts { get; set; } = [];
    }
}
