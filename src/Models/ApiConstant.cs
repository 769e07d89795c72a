/*
 * A plain holder of option values. Its strings start null, and its two byte flags are nullable, so
 * an unset flag reads as null rather than 0.
 */
namespace api.Models;

public class ApiConstant
{
    public int OptionId { get; set; }
    public byte? IsApiDb { get; set; }
    public string ApiPass { get; set; }
    public string AllowTransferCode { get; set; }
    public string OuterServerName { get; set; }
    public string OuterDbName { get; set; }
    public byte? AllowAddAmFromMobyle { get; set; }
    public string? BiginDate { get; set; }
    public string? EndDate { get; set; }
}
