using api.Models;

namespace api.Interfaces;

public interface ITawlaRepository
{
    Task<List<Tawla>> GetAllAsync();
}
