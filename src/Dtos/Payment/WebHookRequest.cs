/*
 * The JSON body of a payment webhook callback. It holds an event name and a data block with order
 * and transaction ids, status, amount, currency, card details, 3-D Secure source-of-funds data, a
 * bilingual response message and merchant details. The nested classes exist only to mirror that
 * JSON tree, and almost every member is nullable so that fields missing from the body deserialize
 * as null. Only Event, Data and ThreeDSecure have fixed JSON names; every other member is matched
 * through the serializer's naming and case settings.
 */
using System.Text.Json.Serialization;

namespace api.Dtos.Payment
{
    public class WebHookRequest
    {
        /// <summary>
        /// Pinned to "event" so that it matches regardless of the naming policy in use.
        /// </summary>
        [JsonPropertyName("event")]
        public string? Event { get; set; }

        [JsonPropertyName("data")]
        public WebHookDataDto? Data { get; set; }

        public class WebHookDataDto
        {
            public string? MerchantOrderId { get; set; }
            public string? KashierOrderId { get; set; }
            public string? OrderReference { get; set; }
            public string? TransactionId { get; set; }
            public string? Status { get; set; }
            public string? Method { get; set; }
            /// <summary>
            /// Non-nullable, so if the field is absent it deserializes to DateTime.MinValue rather
            /// than null.
            /// </summary>
            public DateTime CreationDate { get; set; }
            /// <summary>
            /// Non-nullable, so if the field is absent the amount reads as 0, which looks the same
            /// as a real zero amount.
            /// </summary>
            public decimal Amount { get; set; }
            public string? Currency { get; set; }
            public CardDto? Card { get; set; }
            public MetaDataDto? MetaData { get; set; }
            public SourceOfFundsDto? SourceOfFunds { get; set; }
            public string? TransactionResponseCode { get; set; }
            public TransactionResponseMessageDto? TransactionResponseMessage { get; set; }
            public string? Channel { get; set; }
            public MerchantDetailsDto? MerchantDetails { get; set; }
            /// <summary>
            /// Null when the key is absent, which is different from an empty list.
            /// </summary>
            public List<string>? SignatureKeys { get; set; }
            /// <summary>
            /// Typed as object, so System.Text.Json fills it with a JsonElement rather than a typed
            /// object.
            /// </summary>
            public object? Platform { get; set; }
        }

        public class CardDto
        {
            public CardInfoDto? CardInfo { get; set; }
            public MerchantDto? Merchant { get; set; }
            public decimal Amount { get; set; }
            public string? Currency { get; set; }
        }

        public class CardInfoDto
        {
            public string? CardHolderName { get; set; }
            public string? CardBrand { get; set; }
            public string? MaskedCard { get; set; }
            public string? CardHash { get; set; }
            public string? ExpiryYear { get; set; }
            public string? ExpiryMonth { get; set; }
            /// <summary>
            /// Both token fields are plain strings, passed through as received.
            /// </summary>
            public string? CcvToken { get; set; }
            public string? CardDataToken { get; set; }
        }


        public class MerchantDto
        {
            public string? MerchantRedirectURL { get; set; }
        }

        public class MetaDataDto
        {
            public string? Time { get; set; }
        }

        public class SourceOfFundsDto
        {
            public CardInfoDto? CardInfo { get; set; }
            /// <summary>
            /// "3DSecure" starts with a digit and cannot be a C# identifier, so this attribute maps
            /// it to ThreeDSecure.
            /// </summary>
            [JsonPropertyName("3DSecure")]
            public ThreeDSecureDto? ThreeDSecure { get; set; }
        }

        public class ThreeDSecureDto
        {
            public string? ProcessACSRedirectURL { get; set; }
        }

        public class TransactionResponseMessageDto
        {
            /// <summary>
            /// Holds the same response message in English (En) and Arabic (Ar); either one may be
            /// null.
            /// </summary>
            public string? En { get; set; }
            public string? Ar { get; set; }
        }

        public class MerchantDetailsDto
        {
            public string? MCC { get; set; }
            public string? BusinessIndustry { get; set; }
            public string? MerchantId { get; set; }
            public string? StoreName { get; set; }
        }
    }
}
