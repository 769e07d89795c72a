/*
 * Holds on/off payment switches and the allowed online methods as one comma-separated string,
 * which AllowedMethodsList exposes as a parsed list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace api.Models;

public class PaymentOptions
{
    public int Id { get; set; }
    public bool IsCashOnDeliveryEnabled { get; set; }
    public bool IsOnlinePaymentEnabled { get; set; }
    public string AllowedOnlinePaymentMethods { get; set; }

    [NotMapped] // Prevents EF from trying to save this to the database
    public List<string> AllowedMethodsList
    {
        // Builds a new list on every read, so changes to the returned list are not written back.
        // Example: " card , wallet,," splits into " card " and " wallet", which trim to card and
        // wallet. Null or an empty string gives an empty list. An entry made only of spaces
        // survives as an empty string, because trimming happens after empty entries are removed.
        get
        {
            if (!string.IsNullOrEmpty(AllowedOnlinePaymentMethods))
            {
                var list = new List<string>();
                // Split by comma and remove whitespace
                list.AddRange(
                    AllowedOnlinePaymentMethods.Split(
                        ',',
                        StringSplitOptions.RemoveEmptyEntries
                    ).Select(x => x.Trim())
                );
                return list;
            }
            return new List<string>();
        }
    }
}
