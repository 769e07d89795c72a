/*
 * An offer record with names, audit fields, a nullable active flag, start and end dates held as
 * ints, and its OfferDet lines, which start as an empty list.
 */
using System.ComponentModel.DataAnnotations;

namespace api.Models;

public class Offer
{
    public int GenFileId { get; set; }
    public int? GenFileAutoCode { get; set; }
    public int? GenFileCode { get; set; }
    public string? GenFileName { get; set; }
    public string? GenFileNameEng { get; set; }
    public string? Note { get; set; }
    public int? CreatedUserId { get; set; }
    public int? UpdateUserId { get; set; }
    public int? IntCreatedDate { get; set; }
    public int? IntUpdateDate { get; set; }

    /// <summary>
    /// Timestamp makes EF Core treat ClientTimes as a row-version concurrency token. An update
    /// whose stored value no longer matches throws DbUpdateConcurrencyException instead of
    /// overwriting the row.
    /// </summary>
    [Timestamp]
    public byte[] ClientTimes { get; set; }

    public int? AmClassId { get; set; }
    public byte? IsActiveOver { get; set; }
    public int? IntOverStartDate { get; set; }
    public int? IntOverEndDate { get; set; }
    public List<OfferDet> OfferDets { get; set; } = new List<OfferDet>();
}
