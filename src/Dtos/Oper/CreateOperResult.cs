/*
 * The outcome of creating an operation: a success flag, an error message, and the OperHead entity
 * itself.
 */
using api.Models;

namespace api.Dtos.Oper
{
    public class CreateOperResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }

        public OperHead Oper { get; set; }
    }
}
