/*
 * Models a Kashier payment session as deserialized JSON. KashierSessionDto holds the session
 * record and nests PaymentParamsDto, which in turn nests CustomerDto. KashierSessionDto also keeps
 * a list of PaymentHistoryDto status entries.
 */
using System;
using System.Text.Json.Serialization;

namespace api.Dtos.Payment
{
    public class KashierSessionDto
    {
        /// <summary>
        /// Maps the JSON key "_id" to Id, because ordinary property naming would not match the
        /// leading underscore.
        /// </summary>
        [JsonPropertyName("_id")]
        public string Id { get; set; }
        public string Status { get; set; }
        public string MerchantId { get; set; }
        public string ApiKey { get; set; }
        public string ApmTraceId { get; set; }
        public string SessionUrl { get; set; }
        public int FailureAttempts { get; set; }
        public int MaxFailureAttempts { get; set; }
        public decimal CapturedAmount { get; set; }
        public decimal RefundedAmount { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public PaymentParamsDto PaymentParams { get; set; }
        /// <summary>
        /// Starts as an empty list so History is not null when the JSON omits it.
        /// </summary>
        public List<PaymentHistoryDto> History { get; set; } = new();
    }

    public class PaymentParamsDto
    {
        public string Display { get; set; }
        public decimal Amount { get; set; }
        public string Currency { get; set; }
        public string Order { get; set; }
        public string MerchantRedirect { get; set; }
        public string Type { get; set; }
        public string AllowedMethods { get; set; }
        public string StoreName { get; set; }
        public string Store { get; set; }
        public decimal OriginalAmount { get; set; }
        public string Hash { get; set; }
        public CustomerDto Customer { get; set; }
    }

    public class CustomerDto
    {
        public string Email { get; set; }
        public string Reference { get; set; }
    }

    public class PaymentHistoryDto
    {
        public string Status { get; set; }
        public DateTime Date { get; set; }
    }
}
