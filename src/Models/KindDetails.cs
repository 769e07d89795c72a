/*
 * Extra data for one Kind, tied by KindId: a new name and a stopped flag.
 */
namespace api.Models;

public class KindDetails
{
    public int KindDetailsId { get; set; }
    public int KindId { get; set; } // Foreign Key to Kind
    public string NewKindName { get; set; }
    public bool IsStopped { get; set; }
}
