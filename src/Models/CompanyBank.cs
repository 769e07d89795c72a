namespace api.Models;

/// <summary>
/// Company bank setting linking an option to a bank account.
/// </summary>
public class CompanyBank
{
    public int OptionId { get; set; }

    // Navigation properties for related bank details
    public Bank BankAccount { get; set; }
}
