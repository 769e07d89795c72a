/*
 * One balance row per item unit: ids, unit name, conversion and barcode, item code and name, and a
 * non-nullable quantity and value that default to 0.
 */
namespace api.Models;

public class StorageBalance
{
    public int TypeId { get; set; }
    public int ItemId { get; set; }
    public string UnitName { get; set; }
    public decimal UnitConvert { get; set; }
    public string UnitBarCode { get; set; }
    public string ItemCode { get; set; }
    public string ItemName { get; set; }
    public decimal BalanceQty { get; set; }
    public decimal BalanceValue { get; set; }
}
