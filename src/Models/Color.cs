/*
 * A color record with an optional code, names, note, audit user ids, and created and updated dates
 * held as ints. Every field but ColorId is nullable, and Stoped is a nullable byte flag.
 */
namespace api.Models;

public class Color
{
    public int ColorId { get; set; }
    public int? ColorCode { get; set; }
    public int? ColorAutoCode { get; set; }
    public string? ColorName { get; set; }
    public string? NameEng { get; set; }
    public string? Note { get; set; }
    public int? CreatedUserId { get; set; }
    public int? UpdateUserId { get; set; }
    public int? IntCreatedDate { get; set; }
    public int? IntUpdateDate { get; set; }
    public decimal? ItemDisc { get; set; }
    public byte? Stoped { get; set; }
}
