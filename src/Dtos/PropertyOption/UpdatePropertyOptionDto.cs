/*
 * Carries only the new untyped value for an existing property option.
 */
namespace api.Dtos.PropertyOption
{
    public class UpdatePropertyOptionDto
    {
        public object Value { get; set; }
    }
}
