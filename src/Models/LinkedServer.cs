/*
 * Pairs an optional Name with an optional DataSource string.
 */
namespace api.Models;

public class LinkedServer
{
    public string? Name { get; set; }
    public string? DataSource { get; set; }
}
