/*
 * Declares async listing of cities by country id and optional state id, single-city lookup, and a
 * city price upsert.
 */
using api.Models;

namespace api.Interfaces
{
    public interface IShippingPricesRepository
    {
        Task<List<City>> GetCitiesWithShippingPrice(int countryId, int? stateId);
        Task<City> GetCityById(int cityId);
        Task UpsertShippingPrice(int cityId, decimal price);
    }
}
