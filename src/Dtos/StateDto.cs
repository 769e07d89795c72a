/*
 * Returns a state's id, name and code.
 */
namespace api.Dtos
{
    public class StateDto
    {
        public int StateId { get; set; }
        public string StateName { get; set; }
        public string StateCode { get; set; }
    }
}
