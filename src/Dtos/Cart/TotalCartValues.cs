/*
 * Cart totals held as decimals that all default to zero: gross value, discount, additions, tax and
 * net, with percentages and amounts. Nothing here computes or checks how they relate.
 */
namespace api.Dtos.Cart
{
    public class TotalCartValues
    {
        public decimal TotalValue { get; set; }
        public decimal TotalValueWithDisc { get; set; }
        public decimal TotalDiscountValue { get; set; }
        public decimal DiscountPer { get; set; }
        public decimal DiscountValue { get; set; }
        public decimal AddPer { get; set; }
        public decimal AddValue { get; set; }
        public decimal TotalTaxPer { get; set; }
        public decimal TotalTaxValue { get; set; }
        public decimal TotalNet { get; set; }
        public decimal TotalNetWithTax { get; set; }
    }
}
