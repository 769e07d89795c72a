/*
 * Contract to read, create and drop a linked server; create and drop return strings.
 */
using api.Models;

namespace api.Interfaces;

public interface ILinkedServerRepository
{
    Task<LinkedServer> GetLinkedServerAsync();
    Task<string> CreateLinkedServerAsync();
    Task<string> DropLinkedServerAsync();

}
