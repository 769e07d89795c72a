/*
 * Declares async listing of opers by filters and lookup by oper id with an optional client id. It
 * also declares creation from a CreateOrderRequest with optional bank id and image, and
 * cancellation that can restore items to the cart.
 */
using api.Dtos.Oper;
using api.Models;
using Microsoft.AspNetCore.Http;

namespace api.Repositories
{
    public interface IOpersRepository
    {
        Task<PaginatedOpersDto> GetOpersAsync(OperFileters operFileters);
        Task<OperDto?> GetOperAsync(int operId, int? clientId = null);
        Task<CreateOperResult> CreateOperAsync(CreateOrderRequest createOrderRequest, int? bankId = null, IFormFile image = null);
        Task<DeleteOperResponse> CancelOrderAsync(int operId, bool? restoreItemsToCart, int? clientId = null);
    }
}
