/*
 * Describes the current caller; IsAdmin, IsCustomer and IsGuest compare Role case-sensitively, so
 * any other role or a null role makes all three false.
 */
namespace api.Dtos
{
    public class UserContextModel
    {
        public bool IsAuthenticated { get; set; }
        public string Role { get; set; }
        public int? ClientId { get; set; }
        public string Name { get; set; }
        public bool IsAdmin => Role == "Admin";
        public bool IsCustomer => Role == "Customer";
        public bool IsGuest => Role == "Guest";
        public int? PriceId { get; set; }
        public string SessionId { get; set; }
    }
}
