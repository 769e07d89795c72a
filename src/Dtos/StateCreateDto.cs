/*
 * Carries the country id, name and code needed to create a state.
 */
using System.ComponentModel.DataAnnotations;

namespace api.Dtos
{
    public class StateCreateDto
    {
        public int CountryId { get; set; }

        public string StateName { get; set; }

        public string StateCode { get; set; }
    }
}
