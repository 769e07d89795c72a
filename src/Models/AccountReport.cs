/*
 * A flat row shape for an account report with no navigation properties or logic, so every value it
 * carries comes from whatever query or mapping fills it. Most numeric fields are nullable, so a
 * missing source value stays null instead of reading as zero. OperId, OperDetId, SndStatus,
 * TaxValue, TaxValue2, ExpenseValue, SarafCashValue, IsDebitBasicAcc and IsMultiOperDet are not
 * nullable and default to 0. OperDate, OperTime and OperDueDate are held as strings, while
 * IntOperDetDate is an int.
 */
namespace api.Models;

public class AccountReport
{
    /// <summary>
    /// Debit and Credit are separate nullable values. In an Enumerable.Sum over rows, a null entry
    /// is skipped rather than counted as zero.
    /// </summary>
    public Nullable<decimal> Debit { get; set; }

    public Nullable<decimal> Credit { get; set; }

    public Nullable<int> AccId { get; set; }

    /// <summary>
    /// BalanceAfter is stored as given; nothing in this class derives it from Debit and Credit.
    /// </summary>
    public Nullable<decimal> BalanceAfter { get; set; }

    public string AccName { get; set; }

    public Nullable<int> IntOperDetDate { get; set; }

    public Nullable<decimal> OperProfit { get; set; }

    public string Notes { get; set; }

    public string MstNo { get; set; }

    public string BenefName { get; set; }

    public string BankName { get; set; }

    /// <summary>
    /// Flags such as IsFormForFat, IsDebitBasicAcc, IsMultiOperDet and IsReview are bytes rather
    /// than bools, so code reading them compares numbers, and the nullable ones may also be null.
    /// </summary>
    public Nullable<byte> IsFormForFat { get; set; }

    public string PayMethodName2 { get; set; }

    public string ClientAccName2 { get; set; }

    public string StorName2 { get; set; }

    public Nullable<int> SectionTypeNo { get; set; }

    /// <summary>
    /// OperId and OperDetId are plain ints, so a row built without them holds 0.
    /// </summary>
    public int OperId { get; set; }

    public Nullable<int> TransId { get; set; }

    public string OperTypeName { get; set; }

    public string OperDate { get; set; }

    public string BasicAccCode { get; set; }

    public string BasicAccName { get; set; }

    public Nullable<int> OperCode { get; set; }

    public Nullable<int> OperAutoCode { get; set; }

    public string CreatedUserName { get; set; }

    public byte SndStatus { get; set; }

    public Nullable<int> CreatedUserId { get; set; }

    public Nullable<int> OperHeadTimes { get; set; }

    public string Notes2 { get; set; }

    public Nullable<int> ClientAccId { get; set; }

    public string OperTime { get; set; }

    public string MowFatNo { get; set; }

    public string MowFatDate { get; set; }

    public string OperDueDate { get; set; }

    public int OperDetId { get; set; }

    /// <summary>
    /// EngDebit, EngCredit and EngBalanceAfter are a second set of nullable amounts beside Debit,
    /// Credit and BalanceAfter; this class keeps no link between the two sets.
    /// </summary>
    public Nullable<decimal> EngDebit { get; set; }

    public Nullable<decimal> EngCredit { get; set; }

    public string EmployName { get; set; }

    public Nullable<int> EmployId { get; set; }

    public string CurrencyName { get; set; }

    public Nullable<decimal> CurrencyUnitConvert { get; set; }

    public Nullable<decimal> EngBalanceAfter { get; set; }

    public Nullable<decimal> DetCurrencyUnitConvert { get; set; }

    /// <summary>
    /// TaxValue and TaxValue2 are non-nullable, so a missing value reads as 0 rather than null.
    /// </summary>
    public decimal TaxValue { get; set; }

    public Nullable<int> SBranchId { get; set; }

    public Nullable<decimal> CashValue { get; set; }

    public Nullable<int> DetCurrencyId { get; set; }

    public Nullable<int> BasicAccId { get; set; }

    public Nullable<int> BasicOperId { get; set; }

    public Nullable<int> CostManId { get; set; }

    public Nullable<int> CostGroupId { get; set; }

    public Nullable<int> CostOperId { get; set; }

    public Nullable<int> ClientCostOperId { get; set; }

    public Nullable<int> SarafBasicOperId { get; set; }

    public Nullable<int> ContractId { get; set; }

    public Nullable<short> CompId { get; set; }

    public Nullable<decimal> OperValue { get; set; }

    public Nullable<decimal> OperNetValue { get; set; }

    public Nullable<decimal> OperNetValueWithTax { get; set; }

    public decimal TaxValue2 { get; set; }

    public string ExtendBasicAccName { get; set; }

    public byte IsDebitBasicAcc { get; set; }

    public byte IsMultiOperDet { get; set; }

    public string CName { get; set; }

    public string EditCName { get; set; }

    public Nullable<int> ExtAccId { get; set; }

    public Nullable<int> ExtAccId2 { get; set; }

    public Nullable<int> AnalysisCode { get; set; }

    public string AnalysisName { get; set; }

    public Nullable<int> MasterSectionTypeNo { get; set; }

    public string ExtOperTypeName { get; set; }

    public Nullable<int> ExtOperId { get; set; }

    public Nullable<byte> PayMethodId { get; set; }

    public Nullable<decimal> OperDiscValue { get; set; }

    public decimal ExpenseValue { get; set; }

    public decimal SarafCashValue { get; set; }

    public Nullable<int> GlinkStorId { get; set; }

    public string GlinkStorName { get; set; }

    public string BranchName { get; set; }

    public Nullable<byte> IsReview { get; set; }

    public Nullable<int> BranchId { get; set; }

    /// <summary>
    /// These three strings start empty, unlike the other string properties here, which start null.
    /// </summary>
    public string ModiOperDate { get; set; } = string.Empty;

    public string MultiNotes { get; set; } = string.Empty;

    public string AccCode { get; set; } = string.Empty;
}
