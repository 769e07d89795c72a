using api.Models;

namespace api.Interfaces;

public interface IUserService
{
    Task<User?> GetWebUser();
}
