/*
 * Declares async receipt and receipt item value calculations; the item calculation optionally
 * accepts a ReceiptValues argument.
 */
using api.Dtos.Receipt;

namespace api.Interfaces
{
    public interface IReceiptService
    {
        Task<ReceiptValues> CalcReceiptValues(Receipt receipt);
        Task<ReceiptItemValues> CalcReceiptItemValues(ReceiptItem receiptItem, ReceiptValues? receiptValues = null);
    }
}
