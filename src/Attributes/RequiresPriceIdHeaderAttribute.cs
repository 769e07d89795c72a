/*
 * Empty marker attribute that can be placed on classes or methods.
 */
namespace api.Attributes;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class RequiresPriceIdHeaderAttribute : Attribute
{
}
