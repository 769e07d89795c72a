/*
 * Result of a cart update: the updated cart plus most of the totals in TotalCartValues;
 * DiscountValue, AddPer and TotalTaxPer have no counterpart here.
 */
namespace api.Dtos.Cart
{
    public class UpdateCartResponse
    {
        public decimal TotalValue { get; set; }
        public decimal TotalValueWithDisc { get; set; }
        public decimal TotalDiscountValue { get; set; }
        public decimal DiscountPer { get; set; }

        public decimal AddValue { get; set; }

        public decimal TotalTaxValue { get; set; }
        public decimal TotalNet { get; set; }
        public decimal TotalNetWithTax { get; set; }
        public CartDto UpdatedCart { get; set; }
    }
}
