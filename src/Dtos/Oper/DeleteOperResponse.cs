/*
 * A status number and a message for a delete operation. Message starts as an empty string rather
 * than null.
 */
namespace api.Dtos.Oper
{
    public class DeleteOperResponse
    {
        public int Status { get; set; }
        public string Message { get; set; } = string.Empty;
    }
}
