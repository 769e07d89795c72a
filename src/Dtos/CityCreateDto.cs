/*
 * Carries the state id and name needed to create a city.
 */
using System.ComponentModel.DataAnnotations;

namespace api.Dtos
{
    public class CityCreateDto
    {
        public int StateId { get; set; }

        public string CityName { get; set; }
    }
}
