/*
 * A minimal head record that links an ApiOperId and an OrderId to its MyFatDet lines, which start
 * as an empty list, plus an optional status.
 */
using System.Text.Json.Serialization;
using api.Models;

namespace api.Models;

public class MyOperHead
{
    public int OperId { get; set; } // Primary Key

    public int ApiOperId { get; set; }

    public int OrderId { get; set; }
    public List<MyFatDet> FatDets { get; set; } = new List<MyFatDet>();
    public byte? OperStatus { get; set; }
}
