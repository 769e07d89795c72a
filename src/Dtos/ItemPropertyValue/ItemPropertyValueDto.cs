/*
 * Item property values in three shapes: a read shape that includes the property name and option
 * value, a create shape keyed by UnitId and GroupPropertyId, and an update shape with only Value
 * and OptionId.
 */
namespace api.Dtos.ItemPropertyValue
{
    public class ItemPropertyValueDto
    {
        public int ItemPropertyValueId { get; set; }
        public int TypeId { get; set; }
        public int GroupPropertyId { get; set; }
        public string PropertyName { get; set; }
        public string Value { get; set; }
        public int? OptionId { get; set; }
        /// <summary>
        /// Declared dynamic, so any type can be assigned and member access is resolved at runtime.
        /// </summary>
        public dynamic OptionValue { get; set; }
    }

    public class CreateItemPropertyValueDto
    {
        public int UnitId { get; set; }
        public int GroupPropertyId { get; set; }
        public string Value { get; set; }
        public int? OptionId { get; set; }
    }

    public class UpdateItemPropertyValueDto
    {
        public string Value { get; set; }
        public int? OptionId { get; set; }
    }
}
