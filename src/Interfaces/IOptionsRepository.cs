using api.Models;

namespace api.Interfaces
{
    public interface IOptionsRepository
    {
        Task<List<Option>> GetAllOptionsAsync();
        /// <summary>
        /// Synchronous: it returns the option itself, not a task.
        /// </summary>
        Option GetOptionValueByCode(string optionCode);
    }
}
