/*
 * Describes a client account: identity, contact, verification state, pricing, tax numbers, balance
 * and location fields. Password still holds its value in memory. JsonIgnore also skips it when
 * JSON is read in, so a JSON body cannot set it. Numeric ids and money fields are mostly nullable,
 * so an unfilled value reads as null rather than 0.
 */
using System.Text.Json.Serialization;

namespace api.Models;

public class ClientInfo
{
    public int ClientId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
    /// <summary>
    /// IsEmailVerified and VerificationCode sit side by side; this class neither checks nor clears
    /// the code itself.
    /// </summary>
    public bool IsEmailVerified { get; set; }
    public string? VerificationCode { get; set; }
    public bool HasAccountReport { get; set; }
    /// <summary>
    /// PayByCashOnly is a byte flag, not a bool, and defaults to 0.
    /// </summary>
    public byte PayByCashOnly { get; set; }
    /// <summary>
    /// Password is left out wherever this record is returned.
    /// </summary>
    [JsonIgnore]
    public string Password { get; set; } = string.Empty;
    public int PriceId { get; set; }
    public string Uuid { get; set; }
    public int? AmId { get; set; }
    public int? AmCode { get; set; }
    public int? AccId { get; set; }
    public int? EmployAccId { get; set; }
    public string TaxFileNo { get; set; }
    public string TaxRecordNo { get; set; }
    public string NationalNo { get; set; }
    /// <summary>
    /// MaxCredit and CurBalance are nullable, so a client without that data holds null rather than
    /// 0; nothing here compares the two.
    /// </summary>
    public decimal? MaxCredit { get; set; }
    public decimal? CurBalance { get; set; }
    public int? DayId { get; set; }
    public string CityName { get; set; }
    public string CountryName { get; set; }
    public string Address { get; set; }
    public string AccBarcode { get; set; }
    public decimal? KestValue { get; set; }
    /// <summary>
    /// IntKestDate and IntLastVisitDate are ints, not DateTime values.
    /// </summary>
    public int? IntKestDate { get; set; }
    public decimal? TotalKestValue { get; set; }
    public byte? IsWebAcc { get; set; }
    public byte? HasSavedInServer { get; set; }
    public int? IntLastVisitDate { get; set; }
    public string LocationCode { get; set; }
}
