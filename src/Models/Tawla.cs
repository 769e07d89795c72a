namespace api.Models;

/// <summary>
/// A record with GenId, optional code and name, an optional HallId, and numeric busy and special
/// flags.
/// </summary>
public class Tawla
{
    public int GenId { get; set; }
    public int? GenCode { get; set; }
    public string? GenName { get; set; }
    public int? HallId { get; set; }
    public int? IsBusy { get; set; }
    public byte? IsSpecialTawla { get; set; }
}
