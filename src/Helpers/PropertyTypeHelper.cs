/*
 * Converts the PropertyType enum to and from display names, lists all types as id/name pairs, and
 * turns stored string values into typed objects. The private _map dictionary is the single source
 * for the names, so a new enum member must be added there for ToName, ToEnum and GetAll to know
 * it.
 */
using api.Constants.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace api.Helpers
{
    public static class PropertyTypeHelper
    {
        public static string ToName(this PropertyType type)
        {
            // An enum value missing from _map throws a KeyNotFoundException.
            return _map[type];
        }

        public static PropertyType ToEnum(string name)
        {
            // The match is exact and case-sensitive. An unknown name gives the default pair, whose
            // Key is the enum's zero value, not an error.
            return _map.FirstOrDefault(x => x.Value == name).Key;
        }

        public static List<object> GetAll()
        {
            var list = new List<object>();

            // Anonymous objects are boxed into List<object> so they serialize as {id, name}, with
            // id as the enum's integer value.
            list.AddRange(_map.Select(x => new
            {
                id = (int)x.Key,
                name = x.Value
            }));

            return list;
        }


        public static object GetPropertyValue(string value, PropertyType propertyType)
        {
            // Failed parses give 0, DateTime.MinValue or false instead of throwing. Boolean
            // accepts only "true" or "false", ignoring case. Color has no arm, so it falls to the
            // default and is returned as the raw string.
            return propertyType switch
            {
                PropertyType.Number => decimal.TryParse(value, out var d) ? d : 0,
                PropertyType.Date => DateTime.TryParse(value, out var dt) ? dt : DateTime.MinValue,
                PropertyType.Boolean => bool.TryParse(value, out var b) && b,
                PropertyType.Text => value,
                _ => value
            };
        }



        // helper dictionary
        private static readonly Dictionary<PropertyType, string> _map = new()
        {
            { PropertyType.Text, "Text" },
            { PropertyType.Number, "Number" },
            { PropertyType.Boolean, "Boolean" },
            { PropertyType.Date, "Date" },
            { PropertyType.Color, "Color" }
        };
    }
}
