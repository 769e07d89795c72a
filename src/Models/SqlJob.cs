namespace api.Models;

/// <summary>
/// Names a scheduled SQL job and its run interval in seconds.
/// </summary>
public class SqlJob
{
    public string Name { get; set; } = string.Empty;
    public int IntervalSeconds { get; set; }
}
