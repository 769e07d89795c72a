/*
 * Maps a group-property link to its DTO, including the property's name, its type and every option,
 * and builds a new link from a create payload.
 */
using api.Dtos.GroupProperty;
using api.Models;

namespace api.Mappers
{
    public static class GroupPropertyMapper
    {
        /// <summary>
        /// Property and Options must both be loaded, because Property is dereferenced directly and
        /// Options is enumerated.
        /// </summary>
        public static GroupPropertyDto ToDto(this GroupProperty groupProperty)
        {
            var groupPropertyDto = new GroupPropertyDto
            {
                GroupPropertyId = groupProperty.GroupPropertyId,
                GroupId = groupProperty.GroupId,
                PropertyId = groupProperty.PropertyId,
                Name = groupProperty.Property.Name,
                PropertyType = groupProperty.Property.PropertyType
            };

            // Options gets a new list, and the ToDto result for each option is appended in order;
            // an empty Options collection gives an empty list.
            groupPropertyDto.Options = new();
            groupPropertyDto.Options.AddRange(groupProperty.Options.Select(o => o.ToDto()));
            return groupPropertyDto;
        }

        /// <summary>
        /// GroupPropertyId is left at its default.
        /// </summary>
        public static GroupProperty ToGroupProperty(this CreateGroupPropertyDto createGroupPropertyDto)
        {
            return new GroupProperty
            {
                PropertyId = createGroupPropertyDto.PropertyId,
                GroupId = createGroupPropertyDto.GroupId
            };
        }
    }
}
