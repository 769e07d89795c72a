/*
 * Links a GenAccId to an AccId and a name that defaults to empty.
 */
namespace api.Models;

public class Bank
{
    public int GenAccId { get; set; }
    public int AccId { get; set; }
    public string AccName { get; set; } = string.Empty;
}
