/*
 * Reads cities together with their shipping price, state and country, and creates or changes a
 * city's shipping price. The city list is always limited to one country and, optionally, to one
 * state within it. UpsertShippingPrice keeps one price row per city, matched by CityId, and saves
 * at once.
 */
using api.Data;
using api.Interfaces;
using api.Models;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories;

public class ShippingPricesRepository : IShippingPricesRepository
{
    private readonly AppDbContext _context;
    
    public ShippingPricesRepository(AppDbContext context)
    {
        _context = context;
    }

    public async Task<List<City>> GetCitiesWithShippingPrice(int countryId, int? stateId)
    {
        var citiesQuery = _context.Cities
            .Include(c => c.ShippingPrice)
            .Include(c => c.State)
            .ThenInclude(s => s.Country)
            .AsQueryable();

        // A null stateId skips the state filter and returns cities from every state of the
        // country.
        if (stateId.HasValue)
        {
            citiesQuery = citiesQuery.Where(c => c.StateId == stateId);
        }

        citiesQuery = citiesQuery.Where(c => c.State.CountryId == countryId);

        return await citiesQuery.ToListAsync();
    }

    

    public async Task<City?> GetCityById(int cityId)
    {
        return await _context.Cities
            .Include(c => c.ShippingPrice)
            .Include(c => c.State)
            .ThenInclude(s => s.Country)
            .FirstOrDefaultAsync(c => c.CityId == cityId);
    }

    public async Task UpsertShippingPrice(int cityId, decimal price)
    {
        var shippingPrice = await _context.ShippingPrices
            .FirstOrDefaultAsync(sp => sp.CityId == cityId);

        // When the city has no row yet, one is added with the given price; otherwise, the existing
        // row's price is overwritten.
        if (shippingPrice == null)
        {
            shippingPrice = new ShippingPrice
            {
                CityId = cityId,
                Price = price
            };
            _context.ShippingPrices.Add(shippingPrice);
        }
        else
        {
            shippingPrice.Price = price;
            _context.ShippingPrices.Update(shippingPrice);
        }

        await _context.SaveChangesAsync();
    }
}
