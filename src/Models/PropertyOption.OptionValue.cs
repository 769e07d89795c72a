/*
 * Column property_option_id; EF keys PropertyOption on OptionId, set in AppDbContext.
 */
namespace api.Models;

public partial class PropertyOption
{
    public int PropertyOptionId { get; set; } // Primary Key

    public string OptionValue { get; set; }
}
