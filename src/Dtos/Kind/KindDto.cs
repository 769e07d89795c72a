/*
 * Minimal kind shape: an id, an optional numeric code, a name and an image URL.
 */
namespace api.Dtos.Kind
{
    public class KindDto
    {
        public int KindId { get; set; }
        public int? KindCode { get; set; }
        public string KindName { get; set; }
        public string ImageUrl { get; set; }

    }
}
