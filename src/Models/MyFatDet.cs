/*
 * A minimal detail line holding a unit and a quantity under a MyOperHead. Its head reference is
 * JsonIgnore, so serializing lines does not loop back.
 */
using System.Text.Json.Serialization;
using api.Models;

namespace api.Models;

public class MyFatDet
{
    public int FatDetId { get; set; } // Primary Key

    public int OperId { get; set; }
    public int UnitId { get; set; }
    public decimal FatQty { get; set; }

    // Navigation properties
    [JsonIgnore]
    public MyOperHead OperHead { get; set; }
}
