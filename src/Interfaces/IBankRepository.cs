/*
 * Contract that returns all banks as a single list, without paging.
 */
using api.Models;

namespace api.Interfaces;

public interface IBankRepository
{
    Task<List<Bank>> GetAllAsync();
}
