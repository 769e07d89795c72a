/*
 * Computes receipt money figures in decimal. CalcReceiptItemValues first prices each line alone:
 * gross total, line discount and price after discount. CalcReceiptValues then turns the receipt's
 * add value and discount percent into one percent ratio over the discounted total. It re-prices
 * every line with that ratio through ApplyTotalRatio before summing nets and tax. ApplyRatios is
 * the shared percent step used for discounts, the ratio and tax.
 */
using System.Collections.Generic;
using System.Linq;
using api.Dtos.Receipt;
using api.Interfaces;
using api.Models;

namespace api.Services
{
    public class ReceiptCoreService : IReceiptCoreService
    {
        public ReceiptValues CalcReceiptValues(Receipt receipt)
        {
            var receiptDetailsValues = new ReceiptValues();

            // Calculate individual item values
            var listReceiptItemValue = new List<ReceiptItemValues>();
            foreach (var receiptItem in receipt.ReceiptItems)
            {
                var receiptItemValue = CalcReceiptItemValues(receiptItem);
                listReceiptItemValue.Add(receiptItemValue);
            }

            // Calculate the total values
            // totalValue = totalValueWithDisc + of all items discount
            var totalValue = listReceiptItemValue.Sum(c => c.Total);
            var totalItemsDiscountValue = listReceiptItemValue.Sum(c => c.DiscountValue);
            var totalValueWithDisc = listReceiptItemValue.Sum(c => c.ValueWithDisc);
            // Guarded against a zero total, since decimal division by zero throws. For example,
            // AddValue 18 over a discounted total of 180 gives AddPer 10.
            var addPer = totalValueWithDisc != 0 ? (receipt.AddValue * 100) / totalValueWithDisc : 0;
            // DiscountPer 5 on 180 gives 9. With AddValue 18 the ratio is then (18 - 9) * 100 /
            // 180 = 5, so every line is raised by 5 percent. A discount larger than the add value
            // makes the ratio negative.
            var receiptDiscountValue = (totalValueWithDisc * receipt.DiscountPer) / 100;
            // A percent of the discounted total, as ApplyRatios takes it.
            var ratio = totalValueWithDisc != 0 ? (receipt.AddValue - receiptDiscountValue) * 100 / totalValueWithDisc : 0;
            receiptDetailsValues.Ratio = ratio;

            // Calculate the total values altogether
            foreach (var itemValue in listReceiptItemValue)
            {
                // ApplyTotalRatio recomputes from PriceWithDisc each time, so this overwrites the
                // ratio-0 figures set per item instead of compounding them.
                ApplyTotalRatio(itemValue, ratio);
            }

            // Calculate the total net values
            var totalNet = listReceiptItemValue.Sum(c => c.NetValue);
            var totalNetWithTax = listReceiptItemValue.Sum(c => c.NetValueWithTax);
            var totalValueTaxValue = listReceiptItemValue.Sum(c => c.TaxValue);
            // Effective tax percent across all lines, 0 for an empty or zero net. For example, tax
            // 26.46 on net 189 gives 14.
            var totalTaxPer = totalNet != 0 ? (totalValueTaxValue * 100) / totalNet : 0;

            // Calculate Receipt's Tax Values [PER / Value]
            receiptDetailsValues.TotalValue = totalValue;
            receiptDetailsValues.TotalValueWithDisc = totalValueWithDisc;
            receiptDetailsValues.TotalItemsDiscountValue = totalItemsDiscountValue;
            receiptDetailsValues.DiscountPer = receipt.DiscountPer;
            receiptDetailsValues.DiscountValue = receiptDiscountValue;
            receiptDetailsValues.AddPer = addPer;
            receiptDetailsValues.AddValue = receipt.AddValue;
            receiptDetailsValues.TotalTaxPer = totalTaxPer;
            receiptDetailsValues.TotalTaxValue = totalValueTaxValue;
            receiptDetailsValues.TotalNet = totalNet;
            receiptDetailsValues.TotalNetWithTax = totalNetWithTax;

            receiptDetailsValues.ReceiptItemsValues = listReceiptItemValue;

            return receiptDetailsValues;
        }

        /// <summary>
        /// Prices one line; receiptValues, when given, applies that receipt's ratio, and without it
        /// the line is priced alone. item.Item must be loaded, because TaxPer is read through it
        /// and the ! does not stop a null from throwing. Example: price 100, quantity 2, 10 percent
        /// discount and 14 percent tax give total 200, discount 20, price with discount 90 and line
        /// value 180.
        /// </summary>
        public ReceiptItemValues CalcReceiptItemValues(ReceiptItem item, ReceiptValues? receiptValues = null)
        {
            var price = item.Price;
            var total = price * item.Quantity;

            var discPer = item.DiscountPer;
            var taxPer = item.Item!.TaxPer;

            var priceWithTax = ApplyRatios(price, taxPer);
            var discValue = (discPer * total) / 100;
            var priceWithDisc = ApplyRatios(price, -discPer);
            var valueWithDisc = priceWithDisc * item.Quantity;

            var receiptItemValue = new ReceiptItemValues
            {
                Item = item.Item,
                Quantity = item.Quantity,

                Price = price,
                Total = total,

                DiscountPer = discPer,
                DiscountValue = discValue,

                TaxPer = taxPer,
                PriceWithTax = priceWithTax,

                PriceWithDisc = priceWithDisc,
                ValueWithDisc = valueWithDisc,
            };

            // apply without the total (just set values)
            ApplyTotalRatio(receiptItemValue, 0);

            // The ratio-0 pass above fills the net fields even with no receipt; this second pass
            // replaces them.
            if (receiptValues != null)
            {
                var ratio = receiptValues.Ratio;
                ApplyTotalRatio(receiptItemValue, ratio);
            }


            return receiptItemValue;
        }

        private static decimal ApplyRatios(decimal value, decimal ratio)
        {
            // Raises the value by ratio percent, or lowers it for a negative ratio: 100 with 14
            // gives 114, and 100 with -10 gives 90.
            return value * (1 + ratio / 100);
        }

        /// <summary>
        /// Fills the net and tax fields from PriceWithDisc, Quantity and TaxPer only. For example,
        /// 90 at ratio 5 with quantity 2 gives net price 94.5, net value 189, tax 26.46, net price
        /// with tax 107.73 and net value with tax 215.46.
        /// </summary>
        private static void ApplyTotalRatio(ReceiptItemValues itemValues, decimal ratio)
        {
            var netPrice = ApplyRatios(itemValues.PriceWithDisc, ratio);
            var netValue = netPrice * itemValues.Quantity;

            // Tax is taken on the net value, after both the line discount and the receipt ratio.
            var taxValue = netValue * itemValues.TaxPer / 100;

            var netPriceWithTax = ApplyRatios(netPrice, itemValues.TaxPer);
            var netValueWithTax = netPriceWithTax * itemValues.Quantity;

            itemValues.TaxValue = taxValue;

            itemValues.NetPrice = netPrice;
            itemValues.NetValue = netValue;

            itemValues.NetPriceWithTax = netPriceWithTax;
            itemValues.NetValueWithTax = netValueWithTax;
        }
    }
}
