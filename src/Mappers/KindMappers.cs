/*
 * Maps kinds to a list DTO with a single display name and to a details DTO that keeps the stored
 * name and its override apart, following the same rules as the group mappers.
 */
using api.Dtos.Kind;
using api.Models;

namespace api.Mappers
{
    public static class KindMappers
    {
        /// <summary>
        /// Shows KindDetails.NewKindName when it is non-empty and KindName otherwise; missing
        /// KindDetails also falls back to KindName.
        /// </summary>
        public static KindDto ToDto(this Kind kind, string? imageUrl = null)
        {
            return new KindDto
            {
                KindId = kind.KindId,
                KindCode = kind.KindCode,
                KindName = string.IsNullOrEmpty(kind.KindDetails?.NewKindName)
            ? kind.KindName
            : kind.KindDetails.NewKindName,
                ImageUrl = imageUrl
            };
        }

        /// <summary>
        /// IsStopped is false when KindDetails is missing.
        /// </summary>
        public static KindDetailsDto ToDetailsDto(this Kind kind, string? imageUrl = null)
        {
            return new KindDetailsDto
            {
                KindId = kind.KindId,
                KindCode = kind.KindCode,
                KindName = kind.KindName,
                ImageUrl = imageUrl,
                NewKindName = kind.KindDetails?.NewKindName,
                IsStopped = kind.KindDetails?.IsStopped ?? false
            };
        }
    }
}
