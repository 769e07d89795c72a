/*
 * In and out quantities and costs, min and max quantities and the last operation, as columns of
 * the api_types_qtys mirror. Each column maps to snake_case, and EF keys this entity on
 * QuantityId, set in AppDbContext.
 */
using System;

namespace api.Models;

public partial class TypeQuantity
{
    public int TypeQuantityId { get; set; } // Primary key in the database
    public int?    YearId         { get; set; }
    public decimal? InQty          { get; set; }
    public decimal? OutQty         { get; set; }
    public decimal? InCost         { get; set; }
    public decimal? OutCost        { get; set; }
    public decimal? MinQty         { get; set; }
    public decimal? MaxQty         { get; set; }
    public int?    LastOperCode   { get; set; }
    public DateOnly? LastDate       { get; set; }
    public int?    LastDateTime   { get; set; }
}
