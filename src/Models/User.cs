namespace api.Models;

/// <summary>
/// A system user with login fields, default account, store and branch ids, discount limits and
/// permission links. Most fields are nullable.
/// </summary>
public class User
{
    public int UserId { get; set; }
    public int? UserCode { get; set; }
    public string? UserName { get; set; }
    public string? Password { get; set; }
    public int? DefStorId { get; set; }
    public int? DefAmAccId { get; set; }
    public int? DefEmployAccId { get; set; }
    public int? DefBoxAccId { get; set; }
    /// <summary>
    /// The FatDiscKind, FatMaxPer and FatMaxDisccValue fields are stored as given; this class does
    /// not check them against each other.
    /// </summary>
    public byte? FatDiscKind { get; set; }
    public decimal? FatMaxPer { get; set; }
    public decimal? FatMaxDisccValue { get; set; }
    /// <summary>
    /// The AllowChangeDef* fields are nullable bytes, not bools, so their values stay as stored
    /// numbers.
    /// </summary>
    public byte? AllowChangeDefEmploy { get; set; }
    public byte? AllowChangeDefStor { get; set; }
    public byte? AllowChangeDefBox { get; set; }
    public string? EditPassword { get; set; }
    public int? BranchId { get; set; }
    public int? CompId { get; set; }
    public int? DefSarafAccId { get; set; }
    public byte? AllowChangeDefSaraf { get; set; }

    // ** The list of powers this user has **
    public ICollection<UserPower> UserPowers { get; set; } = new List<UserPower>();
}
