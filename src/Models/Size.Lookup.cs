/*
 * Columns of the api_sizes mirror. SizeId is the key by EF's naming convention and, as an api_
 * primary key, is never generated by EF; XOrder maps to x_order.
 */
namespace api.Models;

public partial class Size
{
    public int SizeId { get; set; }
    public int? SizeCode { get; set; }
    public int? SizeAutoCode { get; set; }
    public int? XOrder { get; set; }
    public string? SizeName { get; set; }
    public string? SizeNameEng { get; set; }
    public string? Note { get; set; }
    public int? CreatedUserId { get; set; }
    public int? UpdatedUserId { get; set; }
    public int? IntCreatedDate { get; set; }
    public int? IntUpdatedDate { get; set; }
    public byte? Stoped { get; set; }
}
