/*
 * Builds a single comma-separated line from an address for display, skipping any part that is
 * empty or whitespace and adding the notes with a label only when there are notes.
 */
using api.Models;

namespace api.Helpers
{
    public static class AddressHelper
    {

        public static string FormatAddress(this Address address)
        {
            // A null address gives an empty string instead of throwing.
            if (address == null)
                return string.Empty;
        
            // City, State and Country are dereferenced directly, so each of these must be loaded,
            // because a null one throws here before the blank filter runs.
            var parts = new List<string>
            {
                address.FullName,              
                address.PhoneNumber,           
                address.StreetAddress,       
                address.City.CityName,      
                address.State.StateName,       
                address.Country.CountryName    
            };

            if (!string.IsNullOrWhiteSpace(address.Notes))
                parts.Add("Notes: " + address.Notes);

            // The filter drops blank parts, so a missing phone number leaves no ", ," gap in the
            // output.
            return string.Join(", ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
        }
    }

}
