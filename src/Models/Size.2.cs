namespace api.Models;

/// <summary>
/// Size record; nearly every column is nullable, so readers must handle missing values.
/// </summary>
public class Size
{
    public int SizeId { get; set; }
    public int? SizeCode { get; set; }
    public int? SizeAutoCode { get; set; }
    public string? SizeName { get; set; }
    public string? NameEng { get; set; }
    public string? Note { get; set; }
    public int? CreatedUserId { get; set; }
    public int? UpdateUserId { get; set; }
    public int? IntCreatedDate { get; set; }
    public int? IntUpdateDate { get; set; }
    public byte? Stoped { get; set; }
}
