/*
 * Carries only the IsStopped flag used to update Stor details.
 */
using System.ComponentModel.DataAnnotations;

namespace api.Dtos.Stor
{
    public class UpdateStorDetails
    {
        public bool IsStopped { get; set; }
    }
}
