/*
 * A flat set of non-nullable balance numbers: in and out quantities and values, Qty, BlanceValue,
 * average costs, and client, fat and order quantities, each with a WPakage variant. All of them
 * default to 0, and Qty is stored rather than derived here from Inq and OutQ.
 */
namespace api.Models;

public class OneTypeBalance
{
    public int CountOfRemainedPackages { get; set; }
    public decimal Inq { get; set; }
    public decimal OutQ { get; set; }
    public decimal Qty { get; set; }
    public decimal InV { get; set; }
    public decimal OutV { get; set; }
    public decimal BlanceValue { get; set; }
    public decimal AvgCost { get; set; }
    public decimal BalanceAvWPrice { get; set; }
    public decimal ClientQty { get; set; }
    public decimal ClientQtyWPakage { get; set; }
    public decimal FatQty { get; set; }
    public decimal FatQtyWPakage { get; set; }
    public decimal OrderQty { get; set; }
    public decimal OrderQtyWPakage { get; set; }
}
