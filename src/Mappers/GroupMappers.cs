/*
 * Maps groups to a list DTO that shows one display name and to a details DTO that keeps the stored
 * name and its override apart; the caller supplies the image URL.
 */
using api.Dtos.Group;
using api.Models;

namespace api.Mappers
{
    public static class GroupMappers
    {
        /// <summary>
        /// Uses GroupDetails.NewGroupName when it is non-empty and the stored GroupName otherwise.
        /// For example, a stored name "Drinks" with override "Beverages" shows "Beverages", and the
        /// same group without GroupDetails shows "Drinks".
        /// </summary>
        public static GroupDto ToDto(this Group group, string? imageUrl = null)
        {
            return new GroupDto
            {
                GroupId = group.GroupId,
                GroupCode = group.GroupCode,
                GroupName = string.IsNullOrEmpty(group.GroupDetails?.NewGroupName)
                    ? group.GroupName
                    : group.GroupDetails.NewGroupName,
                ImageUrl = imageUrl
            };
        }

        /// <summary>
        /// IsStopped defaults to false when GroupDetails is missing.
        /// </summary>
        public static GroupDetailsDto ToDetailsDto(this Group group, string? imageUrl = null)
        {
            return new GroupDetailsDto
            {
                GroupId = group.GroupId,
                GroupCode = group.GroupCode,
                GroupName = group.GroupName,
                ImageUrl = imageUrl,
                NewGroupName = group.GroupDetails?.NewGroupName,
                IsStopped = group.GroupDetails?.IsStopped ?? false
            };
        }
    }
}
