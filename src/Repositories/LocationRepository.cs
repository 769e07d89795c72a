/*
 * Reads, adds and deletes the country, state, city and region lookup rows used by addresses. Reads
 * filter by the parent's id and sort by name. Adds save at once and hand back the same instance.
 * Deletes return null when the id is not found, false when an address still refers to the row, and
 * true once it is removed.
 */
using api.Interfaces;
using api.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace api.Repositories;

public class LocationRepository : ILocationRepository
{
    private readonly AppDbContext _context;
    public LocationRepository(AppDbContext context)
    {
        _context = context;
    }


    #region Read Operations

    /// <summary>
    /// Countries have no parent, so every country is returned, sorted by name.
    /// </summary>
    public async Task<List<Country>> GetCountriesAsync()
    {
        return await _context.Countries
            .OrderBy(c => c.CountryName)
            .ToListAsync();
    }

    /// <summary>
    /// An unknown or childless countryId gives an empty list rather than null; the city and region
    /// reads behave the same way.
    /// </summary>
    public async Task<List<State>> GetStatesByCountryAsync(int countryId)
    {
        return await _context.States
            .Where(s => s.CountryId == countryId)
            .OrderBy(s => s.StateName)
            .ToListAsync();
    }

    public async Task<List<City>> GetCitiesByStateAsync(int stateId)
    {
        return await _context.Cities
            .Where(c => c.StateId == stateId)
            .OrderBy(c => c.CityName)
            .ToListAsync();
    }

    public async Task<List<Region>> GetRegionsByCityAsync(int cityId)
    {
        return await _context.Regions
            .Where(r => r.CityId == cityId)
            .OrderBy(r => r.RegionName)
            .ToListAsync();
    }

    #endregion


    #region Add Operations

    /// <summary>
    /// No check is made for duplicate names or for a missing parent; SaveChangesAsync fills in any
    /// store-generated key on the returned instance.
    /// </summary>
    public async Task<Country> AddCountryAsync(Country country)
    {
        _context.Countries.Add(country);
        await _context.SaveChangesAsync();
        return country;
    }

    public async Task<State> AddStateAsync(State state)
    {
        _context.States.Add(state);
        await _context.SaveChangesAsync();
        return state;
    }

    public async Task<City> AddCityAsync(City city)
    {
        _context.Cities.Add(city);
        await _context.SaveChangesAsync();
        return city;
    }

    public async Task<Region> AddRegionAsync(Region region)
    {
        _context.Regions.Add(region);
        await _context.SaveChangesAsync();
        return region;
    }

    #endregion


    #region Delete Operations

    public async Task<bool?> DeleteCountryAsync(int countryId)
    {
        // FindAsync looks the row up by primary key and returns null when no row matches, which
        // becomes the null result.
        var country = await _context.Countries.FindAsync(countryId);
        if (country == null)
        {
            return null;
        }
        // Only Addresses are checked, so a country whose addresses are gone is removed even if
        // states still point to it. For example, country 3 with one address gives false and stays.
        var isCountryUsed = await _context.Addresses
            .AnyAsync(a => a.CountryId == countryId);
        if (isCountryUsed)
        {
            return false;
        }
        _context.Countries.Remove(country);
        await _context.SaveChangesAsync();
        return true;
    }

    public async Task<bool?> DeleteStateAsync(int stateId)
    {
        var state = await _context.States.FindAsync(stateId);
        if (state == null)
        {
            return null;
        }
        // Same null, false, true pattern as the country delete, checking Addresses.StateId.
        var isStateUsed = await _context.Addresses
            .AnyAsync(a => a.StateId == stateId);
        if (isStateUsed)
        {
            return false;
        }
        _context.States.Remove(state);
        await _context.SaveChangesAsync();
        return true;
    }

    public async Task<bool?> DeleteCityAsync(int cityId)
    {
        var city = await _context.Cities.FindAsync(cityId);
        if (city == null)
        {
            return null;
        }
        // Same pattern, checking Addresses.CityId.
        var isCityUsed = await _context.Addresses
            .AnyAsync(a => a.CityId == cityId);
        if (isCityUsed)
        {
            return false;
        }
        _context.Cities.Remove(city);
        await _context.SaveChangesAsync();
        return true;
    }



    /// <summary>
    /// Regions get no address check: any region that is found is removed and true is returned, and
    /// null is returned only when the id does not exist.
    /// </summary>
    public async Task<bool?> DeleteRegionAsync(int regionId)
    {
        // The region is read together with its City by a filtered query instead of FindAsync.
        var region = await _context.Regions
            .Include(r => r.City)
            .FirstOrDefaultAsync(r => r.RegionId == regionId);
        if (region == null)
        {
            return null;
        }
        _context.Regions.Remove(region);
        await _context.SaveChangesAsync();
        return true;
    }

    #endregion


}
