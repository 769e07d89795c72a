/*
 * Adds a nullable barcode to the api2_types_details row, in column item_barcode.
 */
using System.Text.Json.Serialization;

namespace api.Models;

public partial class TypeDetails
{
    public string? ItemBarcode { get; set; }
}
