/*
 * Carries a group property id and an untyped value for a new option.
 */
namespace api.Dtos.PropertyOption
{
    public class CreatePropertyOptionDto
    {
        public int GroupPropertyId { get; set; }
        public object Value { get; set; }
    }
}
