/*
 * Carries the name and code needed to create a country.
 */
using System.ComponentModel.DataAnnotations;

namespace api.Dtos
{
    public class CountryCreateDto
    {

        public string CountryName { get; set; }

        public string CountryCode { get; set; }
    }
}
