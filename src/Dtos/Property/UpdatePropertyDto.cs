/*
 * Carries update fields; PropertyType is nullable so it can be left unset.
 */
using api.Constants.Properties;


namespace api.Dtos.Property
{
    public class UpdatePropertyDto
    {
        public string Name { get; set; }
        public PropertyType? PropertyType { get; set; }
    }
}
