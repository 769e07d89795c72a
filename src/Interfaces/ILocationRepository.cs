/*
 * Declares async access to a four-level location hierarchy: countries, states by country id,
 * cities by state id and regions by city id. Each level has one add and one delete by id, and
 * deletes return a nullable bool.
 */
using api.Models;

namespace api.Interfaces
{
    public interface ILocationRepository
    {
        Task<List<Country>> GetCountriesAsync();
        Task<List<State>> GetStatesByCountryAsync(int countryId);
        Task<List<City>> GetCitiesByStateAsync(int stateId);
        Task<List<Region>> GetRegionsByCityAsync(int cityId);
        Task<Country> AddCountryAsync(Country country);
        Task<State> AddStateAsync(State state);
        Task<City> AddCityAsync(City city);
        Task<Region> AddRegionAsync(Region region);
        Task<bool?> DeleteCountryAsync(int countryId);
        Task<bool?> DeleteStateAsync(int stateId);
        Task<bool?> DeleteCityAsync(int cityId);
        Task<bool?> DeleteRegionAsync(int regionId);
    }
}
