namespace api.Models;

/// <summary>
/// State within a Country, with child cities.
/// </summary>
public partial class State
{
}
