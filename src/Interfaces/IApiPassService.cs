/*
 * Contract that checks a supplied API pass string, answering true or false.
 */
namespace api.Interfaces;

public interface IApiPassService
{
    Task<bool> CheckApiPassAsync(string apiPass);
}
