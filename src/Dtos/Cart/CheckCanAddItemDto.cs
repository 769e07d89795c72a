/*
 * Answer to whether an item may be added: flag plus message.
 */
namespace api.Dtos.Cart
{
    public class CheckCanAddItemDto
    {
        public bool Status { get; set; }
        public string Message { get; set; }
    }
}
