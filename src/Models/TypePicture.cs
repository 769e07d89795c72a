/*
 * Stores one picture as raw bytes for a TypeId.
 */
namespace api.Models;


public class TypePicture
{
    public int TypePictureId { get; set; }
    public int TypeId { get; set; }
    public byte[] Picture { get; set; }
}
