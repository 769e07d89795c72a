/*
 * Holds a named, nullable version number; Name starts null despite its non-null type.
 */
namespace api.Models;

public partial class ApiVersion
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public int? CurrentVersion { get; set; }
}
