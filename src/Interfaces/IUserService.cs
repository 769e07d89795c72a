/*
 * Declares a nullable lookup of the web user; the interface is partial.
 */
using api.Models;

namespace api.Interfaces;

public partial interface IUserService
{
    Task<User?> GetWebUser();
}
