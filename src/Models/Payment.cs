namespace api.Models;

/// <summary>
/// An online payment of a client's cart; the order is created when it completes.
/// </summary>
public class Payment
{
    public int PaymentId { get; set; }
    public int ClientId { get; set; }
    public string? TransactionId { get; set; }
    public string? MerchantOrderId { get; set; }
    public int AddressId { get; set; }
    public string? LocationCode { get; set; }
    public string? LocationName { get; set; }
    public decimal Amount { get; set; }
    public string? PaymentMethod { get; set; }
    public string Status { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
