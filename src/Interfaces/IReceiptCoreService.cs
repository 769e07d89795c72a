/*
 * Declares synchronous receipt and receipt item calculations; the item call optionally takes a
 * ReceiptValues object.
 */
using api.Dtos.Receipt;

namespace api.Interfaces
{
    public interface IReceiptCoreService
    {
        ReceiptValues CalcReceiptValues(Receipt receipt);
        ReceiptItemValues CalcReceiptItemValues(ReceiptItem receiptItem, ReceiptValues? receiptValues = null);
    }
}
