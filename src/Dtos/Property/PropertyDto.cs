/*
 * Returns a property with its type as a string rather than the enum.
 */
namespace api.Dtos.Property
{
    public class PropertyDto
    {
        public int PropertyId { get; set; }
        public string Name { get; set; }
        public string PropertyType { get; set; }
    }
}
