/*
 * Contract to set a kind's stopped flag or rename it, returning nullable details.
 */
using api.Models;

namespace api.Interfaces;

public interface IKindsDetailsRepository
{
    Task<KindDetails?> UpdateKindIsStopped(int kindId, bool isStopped);
    Task<KindDetails?> UpdateKindNewName(int kindId, string newKindName);
}
