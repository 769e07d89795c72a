/*
 * A flat transfer shape for an operation head and its detail lines. It covers identity and codes,
 * parties and accounts, money figures (value, discount, add, tax, expense, net and profit), store,
 * company and branch ids, sync fields, delivery location and address, tax and contact data, and
 * order state. Almost every field is nullable, so null means "not supplied". Nothing here derives
 * one total from the others; consistency across the money fields is up to the code that fills
 * them.
 */
using api.Dtos.FatDet;

namespace api.Dtos.Oper
{
    public class OperDto
    {
        public int OperId { get; set; }
        public int? SectionTypeNo { get; set; }
        public int? OperCode { get; set; }
        /// <summary>
        /// Stored as text rather than a time type, so no parsing or time-zone handling applies to
        /// it here.
        /// </summary>
        public string OperTime { get; set; }
        public int? BasicAccId { get; set; }
        public int? ClientAccId { get; set; }
        public int? EmployId { get; set; }
        public int? CreatedUserId { get; set; }
        /// <summary>
        /// These three dates are held as int? rather than DateTime, so they carry no time zone or
        /// parsing rules in this type.
        /// </summary>
        public int? IntCreatedDate { get; set; }
        public int? IntOperDate { get; set; }
        public int? IntOperDueDate { get; set; }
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
        /// The flags in this type are byte? rather than bool, so they serialize as numbers or null
        /// instead of true or false.
        /// </summary>
        public byte? IsFormForFat { get; set; }
        public byte? IsFormHasAffectOnStock { get; set; }
        public byte? IsFormForOutputStock { get; set; }
        public int? StorId { get; set; }
        public int? CompId { get; set; }
        public int? BranchId { get; set; }
        public byte? IsSavedInServer { get; set; }
        public string RefrenceId { get; set; }
        public string SaveErrorMes { get; set; }
        public int? SenderOperId { get; set; }
        public byte? IsReviewFromSender { get; set; }
        public byte? IsSenderCompleteStatus { get; set; }
        public byte? IsForPriceWithTax { get; set; }
        public string Notes { get; set; }
        public string LocationCode { get; set; }
        public string LocationName { get; set; }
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
        /// <summary>
        /// Held as a byte? code with no enum in this type, so its meaning is not defined here.
        /// </summary>
        public byte? OrderState { get; set; }
        public byte? IsWeb { get; set; }

        /// <summary>
        /// Starts as an empty list, so an operation with no lines serializes as [] rather than
        /// null.
        /// </summary>
        public List<FatDetDto> FatDets { get; set; } = new List<FatDetDto>();
    }
}
