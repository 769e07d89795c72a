/*
 * Defines payment request shapes: CreatePaymentRequestDto holds the client-supplied fields,
 * CreatePaymentWithImageRequest adds an optional uploaded image, and CreatePaymentRequest repeats
 * those fields with a ClientId.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace api.Dtos.Payment
{
    public class CreatePaymentRequest
    {
        public int ClientId { get; set; }
        public int AddressId { get; set; }
        public string MerchantRedirect { get; set; }
        public string? LocationCode { get; set; }
        public string? LocationName { get; set; }
        public string? Notes { get; set; }
    }
    public class CreatePaymentRequestDto
    {
        public int AddressId { get; set; }
        public string MerchantRedirect { get; set; }
        public string? LocationCode { get; set; }
        public string? LocationName { get; set; }
        public string? Notes { get; set; }
    }
    public class CreatePaymentWithImageRequest
    {
        /// <summary>
        /// FromForm binds the image from multipart form data.
        /// </summary>
        [FromForm]
        public IFormFile? Image { get; set; }
        public CreatePaymentRequestDto PaymentRequest { get; set; }
    }
}
