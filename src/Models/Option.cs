/*
 * Holds an option id with an optional code, name and decimal value.
 */
namespace api.Models;

public class Option
{
    public int OptionId { get; set; }
    public string? OptionCode { get; set; }
    public string? OptionNsame { get; set; }
    public decimal? OptionValue { get; set; }
}
