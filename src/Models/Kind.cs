/*
 * A kind with an optional code and name and one KindDetails navigation record.
 */
namespace api.Models;

public class Kind
{
    public int KindId { get; set; }
    public int? KindCode { get; set; }
    public string? KindName { get; set; }

    public KindDetails KindDetails { get; set; } // Navigation property
}
