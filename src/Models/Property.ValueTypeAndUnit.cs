/*
 * Stored in the value_type and unit columns by the snake_case column mapping.
 */
using System;

namespace api.Models;

public partial class Property
{
    public string ValueType { get; set; } // (text, number, option)
    public string Unit { get; set; }
}
