/*
 * Carries only a decimal quantity, so fractional amounts fit.
 */
namespace api.Dtos.Cart
{
    public class UpdateCartDto
    {
        public decimal Quantity { get; set; }
    } 
}
