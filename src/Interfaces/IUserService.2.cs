using api.Models;

namespace api.Interfaces
{
    public interface IUserService
    {
        Task<User?> GetWebUser();
        /// <summary>
        /// Nullable result gives a third state beyond granted and denied.
        /// </summary>
        Task<bool?> GetUserPower(string powerCode);
    }
}
