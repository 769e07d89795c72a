/*
 * A head record holding codes, int dates, and account, employee, store, branch and company ids. It
 * carries a chain of amounts from OperValue through the discount, add, net, tax and expense
 * values. It also has server-save status, sender flags, location, client identity and address
 * details, and its FatDet lines. Each amount is a separate nullable field, and nothing here keeps
 * OperNetValue or the tax totals consistent with the lines or with each other.
 */
namespace api.Models;

public class OperHead
{
    public int OperId { get; set; }
    public int? SectionTypeNo { get; set; }
    public int? OperCode { get; set; }
    /// <summary>
    /// Strings declared without a question mark here, such as OperTime, Notes and SaveErrorMes,
    /// have no initializer and still start null.
    /// </summary>
    public string OperTime { get; set; }
    public int? BasicAccId { get; set; }
    public int? ClientAccId { get; set; }
    public int? EmployId { get; set; }
    public int? CreatedUserId { get; set; }
    public int? IntCreatedDate { get; set; }
    public int? IntOperDate { get; set; }
    public int? IntOperDueDate { get; set; }
    /// <summary>
    /// The amounts are all nullable, so C# arithmetic over them yields null if any operand is null.
    /// For example, OperValue 100 minus a null OperDiscValue gives null, not 100.
    /// </summary>
    public decimal? OperValue { get; set; }
    public decimal? OperDiscPer { get; set; }
    public decimal? OperDiscValue { get; set; }
    public decimal? OperAddPer { get; set; }
    public decimal? OperAddValue { get; set; }
    public decimal? OperNetValue { get; set; }
    public decimal? CashValue { get; set; }
    public decimal? ResideValue { get; set; }
    public decimal? TaxPer { get; set; }
    public decimal? TaxValue { get; set; }
    public decimal? OperNetValueWithTax { get; set; }
    public decimal? OperExpenseValue { get; set; }
    public decimal? OperNetValueWithTaxAndExp { get; set; }
    public decimal? OperProfit { get; set; }
    /// <summary>
    /// The Is flags are nullable bytes rather than bools, so each has three states: null, 0 or
    /// another byte value.
    /// </summary>
    public byte? IsFormForFat { get; set; }
    public byte? IsFormHasAffectOnStock { get; set; }
    public byte? IsFormForOutputStock { get; set; }
    public int? StorId { get; set; }
    public int? CompId { get; set; }
    public int? BranchId { get; set; }
    public byte? IsSavedInServer { get; set; }
    public string? RefrenceId { get; set; }
    public string SaveErrorMes { get; set; }
    public int? SenderOperId { get; set; }
    public byte? IsReviewFromSender { get; set; }
    public byte? IsSenderCompleteStatus { get; set; }
    public byte? IsForPriceWithTax { get; set; }
    public string Notes { get; set; }
    public string LocationCode { get; set; }
    public string LocationName { get; set; }
    /// <summary>
    /// ExtendTime and ExtendTime2 are the only DateTime fields; the other dates, such as
    /// IntOperDate, are ints.
    /// </summary>
    public DateTime? ExtendTime { get; set; }
    public DateTime? ExtendTime2 { get; set; }
    public decimal? OperDiscValueWithTax { get; set; }
    public decimal? OperAddValueWithTax { get; set; }
    public int? InStorId { get; set; }
    public int? SarafAccId { get; set; }
    public decimal? SarafCashValue { get; set; }
    public byte? PayMethodId { get; set; }
    public string AccUuid { get; set; }
    public string AccUuName { get; set; }
    public string AccUuAddress { get; set; }
    public int? CityId { get; set; }
    public int? CountryId { get; set; }
    public int? AddressId { get; set; }
    public string AddressUuid { get; set; }
    public string TaxFileNo { get; set; }
    public string TaxRecordNo { get; set; }
    public string NationalNo { get; set; }
    public byte? PayByCashOnly { get; set; }
    public string Tel1 { get; set; }
    public int? PriceId { get; set; }
    public int? EmployAccId { get; set; }
    public string Email { get; set; }
    public string AccBarcode { get; set; }
    public byte? OrderState { get; set; }
    public byte? IsWeb { get; set; }
    /// <summary>
    /// FatDets starts as an empty list. Each FatDet points back to this head through a JsonIgnore
    /// reference, so serializing the head includes its lines without looping.
    /// </summary>
    public List<FatDet> FatDets { get; set; } = new List<FatDet>();
}
