/*
 * Prices a receipt by filling each item's price and discount percentage from the price and
 * discount services, then passes the filled receipt to the core service, which computes the
 * totals. The default price class is read from the default_price_class setting on every call. The
 * caller's receipt and items are changed in place.
 */
using api.Dtos.Receipt;
using api.Interfaces;

namespace api.Services
{
    public class ReceiptService : IReceiptService
    {
        private readonly IReceiptCoreService _receiptCoreService;
        private readonly IItemPriceService _itemPriceService;
        private readonly IItemDiscountService _itemDiscountService;
        private readonly ISettingService _settingService;
        public ReceiptService(IReceiptCoreService receiptCoreService,
        IItemPriceService itemPriceService,
        IItemDiscountService itemDiscountService, ISettingService
        settingService)
        {
            _receiptCoreService = receiptCoreService;
            _itemPriceService = itemPriceService;
            _itemDiscountService = itemDiscountService;
            _settingService = settingService;
        }
        public async Task<ReceiptValues> CalcReceiptValues(Dtos.Receipt.Receipt receipt)
        {
            // The async setting lookup is waited on synchronously, and the result, which may be
            // null, is passed as-is to the price lookup.
            int? defaultPriceId = _settingService.GetIntAsync("default_price_class").GetAwaiter().GetResult();
            foreach (var item in receipt.ReceiptItems)
            {
                item.Price = _itemPriceService.GetItemPrice(item.Item, defaultPriceId);
                // An item with no discount gets 0 percent, so the core calculation always sees a
                // number.
                item.DiscountPer = await _itemDiscountService.GetItemDiscount(item.Item) ?? 0;

            }
            return _receiptCoreService.CalcReceiptValues(receipt);
        }

        /// <summary>
        /// Does the same price and discount filling for a single item. receiptValues is passed
        /// through unchanged and may be null.
        /// </summary>
        public async Task<ReceiptItemValues> CalcReceiptItemValues(ReceiptItem receiptItem, ReceiptValues receiptValues = null)
        {

            int? defaultPriceId = _settingService.GetIntAsync("default_price_class").GetAwaiter().GetResult();
            receiptItem.Price = _itemPriceService.GetItemPrice(receiptItem.Item, defaultPriceId);
            receiptItem.DiscountPer = await _itemDiscountService.GetItemDiscount(receiptItem.Item) ?? 0;
            return _receiptCoreService.CalcReceiptItemValues(receiptItem, receiptValues);

        }
    }
}
