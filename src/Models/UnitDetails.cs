namespace api.Models;

/// <summary>
/// Per-unit quantity rules for UnitId: difference, maximum, alert, default and step amounts, a
/// decimal format, and option and stopped flags, all nullable.
/// </summary>
public class UnitDetails
{
    public int UnitDetailsId { get; set; }
    public int UnitId { get; set; }
    public decimal? DiffQty { get; set; }
    public decimal? MaxQty { get; set; }
    public decimal? AlertQty { get; set; }
    public byte? UnitDecimalFormat { get; set; }
    public decimal? DefaultQty { get; set; }
    public decimal? StepQty { get; set; }
    public bool? HasQuantityOptions { get; set; }
    public bool? IsStopped { get; set; }
}
