/*
 * Input for creating orders. CreateOrderRequest adds a ClientId to the fields of
 * CreateOrderRequestDto, and CreateOrderWithImageRequest pairs that DTO with an uploaded image.
 */
using Microsoft.AspNetCore.Mvc;

namespace api.Dtos.Oper
{
    public class CreateOrderRequest
    {
        public int ClientId { get; set; }
        public int AddressId { get; set; }
        public string? LocationCode { get; set; }
        public string? LocationName { get; set; }
        public string? Notes { get; set; }
    }

    public class CreateOrderRequestDto
    {
        public int AddressId { get; set; }
        public string? LocationCode { get; set; }
        public string? LocationName { get; set; }
        public string? Notes { get; set; }
    }

    public class CreateOrderWithImageRequest
    {
        /// <summary>
        /// Binds from multipart form data. Because the property is nullable, a request may leave
        /// out the file.
        /// </summary>
        [FromForm]
        public IFormFile? Image { get; set; }
        /// <summary>
        /// Has no binding attribute of its own, so how it is read from the form depends on the
        /// action's binding.
        /// </summary>
        public CreateOrderRequestDto OrderRequest { get; set; }
    }
}
