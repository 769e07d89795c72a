/*
 * Extends the partial interface with an async lookup by power code, returning a nullable bool.
 */
using api.Models;

namespace api.Interfaces
{
    public partial interface IUserService
    {
        Task<bool?> GetUserPower(string powerCode);
    }
}
