/*
 * Exposes the current UserContextModel through a single read-only property.
 */
using api.Dtos;

namespace api.Services
{
    public interface IUserContext
    {
        UserContextModel Current { get; }
    }
}
