/*
 * Value kinds a property can take, with fixed integer codes zero to four.
 */
namespace api.Constants.Properties;

public enum PropertyType
{
    Text    = 0,
    Number  = 1,
    Boolean = 2,
    Date    = 3,
    Color   = 4
}
