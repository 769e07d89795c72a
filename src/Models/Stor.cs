namespace api.Models;

/// <summary>
/// A store with code and name, plus an optional one-to-one StorDetails record.
/// </summary>
public class Stor
{
    public int StorId { get; set; }
    public int StorCode { get; set; }
    public string StorName { get; set; } = string.Empty;
    public StorDetails? StorDetails { get; set; }
}
