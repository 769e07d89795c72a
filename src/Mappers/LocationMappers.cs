/*
 * Maps the location hierarchy of countries, states, cities and regions between entities and DTOs.
 * Each level has a read mapper and a create mapper. Create mappers copy the parent key where one
 * exists (state to country, city to state, region to city) and leave the entity's own id at its
 * default. One extra city mapper also flattens the parent names and the shipping price.
 */
using api.Dtos;
using api.Models;

namespace api.Mappers
{
    public static class LocationMappers
    {
        public static CountryDto ToDto(this Country country)
        {
            return new CountryDto
            {
                CountryId = country.CountryId,
                CountryName = country.CountryName,
                CountryCode = country.CountryCode
            };
        }

        public static Country ToCountry(this CountryCreateDto countryCreateDto)
        {
            return new Country
            {
                CountryName = countryCreateDto.CountryName,
                CountryCode = countryCreateDto.CountryCode
            };
        }

        /// <summary>
        /// StateDto does not include the parent CountryId.
        /// </summary>
        public static StateDto ToDto(this State state)
        {
            return new StateDto
            {
                StateId = state.StateId,
                StateName = state.StateName,
                StateCode = state.StateCode
            };
        }

        /// <summary>
        /// CountryId links the new state to its country; StateId stays at its default.
        /// </summary>
        public static State ToState(this StateCreateDto stateCreateDto)
        {
            return new State
            {
                CountryId = stateCreateDto.CountryId,
                StateName = stateCreateDto.StateName,
                StateCode = stateCreateDto.StateCode
            };
        }
        /// <summary>
        /// CityDto carries only the id and name, without the parent state.
        /// </summary>
        public static CityDto ToDto(this City city)
        {
            return new CityDto
            {
                CityId = city.CityId,
                CityName = city.CityName
            };
        }
        /// <summary>
        /// State and State.Country must be loaded because they are dereferenced directly;
        /// ShippingPrice is optional, and Price is null when it is missing.
        /// </summary>
        public static CityWithShippingPriceDto ToDtoWithShippingPrice(this City city)
        {
            return new CityWithShippingPriceDto
            {
                CityId = city.CityId,
                CityName = city.CityName,
                StateName = city.State.StateName,
                CountryName = city.State.Country.CountryName,
                Price = city.ShippingPrice?.Price
            };
        }
        public static City ToCity(this CityCreateDto cityCreateDto)
        {
            return new City
            {
                StateId = cityCreateDto.StateId,
                CityName = cityCreateDto.CityName
            };
        }
        /// <summary>
        /// RegionDto leaves out the parent CityId.
        /// </summary>
        public static RegionDto ToDto(this Region region)
        {
            return new RegionDto
            {
                RegionId = region.RegionId,
                RegionName = region.RegionName,
            };
        }
        /// <summary>
        /// CityId links the new region to its city; RegionId stays at its default.
        /// </summary>
        public static Region ToRegion(this RegionCreateDto regionCreateDto)
        {
            return new Region
            {
                CityId = regionCreateDto.CityId,
                RegionName = regionCreateDto.RegionName,
            };
        }
    }
}
