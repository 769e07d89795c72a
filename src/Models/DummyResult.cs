/*
 * Wraps a single non-nullable decimal Value, which defaults to 0.
 */
namespace api.Models;

public class DummyResult
{
    public decimal Value { get; set; }
}
