using api.Models;

namespace api.Interfaces;

public partial interface ITawlaRepository
{
}
