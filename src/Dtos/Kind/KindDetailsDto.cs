/*
 * Has the same fields as KindDto plus a NewKindName and an IsStopped flag that defaults to false.
 */
namespace api.Dtos.Kind
{
    public class KindDetailsDto
    {
        public int KindId { get; set; }
        public int? KindCode { get; set; }
        public string KindName { get; set; }
        public string ImageUrl { get; set; }
        public string NewKindName { get; set; }
        public bool IsStopped { get; set; }
    }
}
