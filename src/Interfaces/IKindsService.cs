/*
 * Service contract for kinds: list all or by optional group id, list details, and update a kind's
 * stopped flag or name.
 */
using api.Dtos.Kind;
using api.Models;

namespace api.Interfaces;

public interface IKindsService
{
    Task<List<KindDto>> GetAllKindsAsync(int? groupId = null);
    Task<List<KindDetailsDto>> GetAllKindsDetailsAsync();
    Task<KindDetails?> UpdateKindIsStoppedAsync(int kindId, bool isStopped);
    Task<KindDetails?> UpdateKindNewNameAsync(int kindId, string newKindName);
}
