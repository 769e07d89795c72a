/*
 * Holds receipt inputs and computed outputs. Receipt lists ReceiptItem lines together with a
 * receipt-wide DiscountPer and AddValue. ReceiptValues and ReceiptItemValues hold the per-line and
 * total figures. The classes only store numbers, and the existing comments mark which totals are
 * before or after discount and with or without tax.
 */
using System.Collections.Generic;
using api.Models;

namespace api.Dtos.Receipt
{
    public class Receipt
    {
        public List<ReceiptItem> ReceiptItems { get; set; } = new List<ReceiptItem>();
        /// <summary>
        /// Receipt-wide discount input, separate from each line's own DiscountPer.
        /// </summary>
        public decimal DiscountPer { get; set; }
        public decimal AddValue { get; set; }
    }

    /// <summary>
    /// Output side of the calculation; every decimal field stays zero until it is set.
    /// </summary>
    public class ReceiptValues
    {
        public List<ReceiptItemValues> ReceiptItemsValues { get; set; } = new List<ReceiptItemValues>();
        public decimal TotalValue { get; set; }                           // قبل الخصم
        public decimal TotalValueWithDisc { get; set; }                   // بعد الخصم مفرد
        public decimal TotalItemsDiscountValue { get; set; }              // إجمالي الخصومات

        public decimal DiscountPer { get; set; }
        public decimal DiscountValue { get; set; }                        // الخصم الكلي

        public decimal AddPer { get; set; }
        public decimal AddValue { get; set; }

        public decimal Ratio { get; set; }

        public decimal TotalTaxPer { get; set; }                   // الضريبة
        public decimal TotalTaxValue { get; set; }                 // الضريبة

        public decimal TotalNet { get; set; }                      // قبل الضريبة
        public decimal TotalNetWithTax { get; set; }               // مع الضريبة
    }

    /// <summary>
    /// Input line: the item, quantity, unit price and that line's own discount percent.
    /// </summary>
    public class ReceiptItem
    {
        /// <summary>
        /// Holds the full Item entity from api.Models, not an item DTO.
        /// </summary>
        public Models.Item Item { get; set; }

        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal DiscountPer { get; set; }
    }

    /// <summary>
    /// Per-line output; Price and the Price fields are per unit, while Total and the Value fields
    /// cover the whole quantity, as the existing comments label them.
    /// </summary>
    public class ReceiptItemValues
    {
        public Models.Item Item { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal Total { get; set; }                 // السعر قبل الخصم

        public decimal DiscountPer { get; set; }
        public decimal DiscountValue { get; set; }

        public decimal TaxPer { get; set; }
        public decimal TaxValue { get; set; }

        public decimal PriceWithTax { get; set; }
        public decimal PriceWithDisc { get; set; }         // السعر بعد الخصم
        public decimal ValueWithDisc { get; set; }         // القيمة بعد الخصم

        public decimal NetPrice { get; set; }              // بدون ضريبة
        public decimal NetValue { get; set; }              // بدون ضريبة بالقيمة

        public decimal NetPriceWithTax { get; set; }       // شامل الضريبة
        public decimal NetValueWithTax { get; set; }       // شامل الضريبة بالقيمة
    }
}
