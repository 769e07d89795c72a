/*
 * Tells clients whether cash on delivery and online payment are enabled, and lists the allowed
 * online methods.
 */
using System.Collections.Generic;

namespace api.Dtos.PaymentOptions
{
    public class PaymentOptionsDto
    {
        public bool IsCashOnDeliveryEnabled { get; set; }
        public bool IsOnlinePaymentEnabled { get; set; }
        public List<string> AllowedOnlinePaymentMethods { get; set; } = new();
    }

}
