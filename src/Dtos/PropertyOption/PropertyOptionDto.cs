/*
 * Returns an option with its id, group property id and untyped value.
 */
namespace api.Dtos.PropertyOption
{
    public class PropertyOptionDto
    {
        public int OptionId { get; set; }
        public int GroupPropertyId { get; set; }
        public object Value { get; set; }
    }
}
