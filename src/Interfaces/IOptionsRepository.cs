using api.Models;

namespace api.Interfaces
{
    public interface IOptionsRepository
    {
        Task<List<Option>> GetAllOptionsAsync();
        /// <summary>
        /// Synchronous despite the Async suffix; callers must not await it.
        /// </summary>
        Option GetOptionValueByCodeAsync(string optionCode);
    }
}
