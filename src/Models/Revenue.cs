/*
 * A slimmer head shape in which every field has the same name and type as one in OperHead, with no
 * lines, store, tax-number or address data. Its amounts are nullable and stored as given.
 * OperNetValueWithTax is not computed here from OperNetValue and TaxValue.
 */
namespace api.Models;
public class Revenue
{

    public int OperId { get; set; }
    public int? SectionTypeNo { get; set; }
    public string OperTime { get; set; }
    public int? BasicAccId { get; set; }
    public int? ClientAccId { get; set; }
    public int? EmployId { get; set; }
    public int? CreatedUserId { get; set; }
    public int? IntCreatedDate { get; set; }
    public int? IntOperDate { get; set; }
    public decimal? OperValue { get; set; }
    public decimal? OperDiscPer { get; set; }
    public decimal? OperDiscValue { get; set; }
    public decimal? OperAddPer { get; set; }
    public decimal? OperAddValue { get; set; }
    public decimal? OperNetValue { get; set; }
    public decimal? TaxPer { get; set; }
    public decimal? TaxValue { get; set; }
    public decimal? OperNetValueWithTax { get; set; }
    public string Notes { get; set; }

    public byte? IsFormForFat { get; set; }

}
