/*
 * Handles opers for customers and admins: filtered listing, fetching one, creating one with an
 * optional image, and cancelling. The role claim decides the scope. For the Customer role, the
 * client id is parsed from the NameIdentifier claim and forced into the filter or passed to the
 * repository. Any other role sends no client id. Creation requires CustomerOnly and maps the
 * repository's Success flag to 200 or 400. Cancellation maps the repository's Status value to a
 * response.
 */
using api.Dtos.Oper;
using api.Repositories;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace api.Controllers
{
    [ApiController]
    [Route("api/opers")]
    [Authorize(Policy = "CustomerOrAdmin")]
    public class OpersController : ControllerBase
    {
        private readonly IOpersRepository _opersRepository;

        public OpersController(IOpersRepository opersRepository)
        {
            _opersRepository = opersRepository;
        }

        [HttpGet]
        public async Task<IActionResult> GetOpers([FromQuery] OperFileters operFileters)
        {
            var role = User.FindFirstValue(ClaimTypes.Role);
            if (role == "Customer")
            {
                var clientId = User.FindFirstValue(ClaimTypes.NameIdentifier);
                // This overwrites any ClientId a customer put in the query, so that value is
                // ignored for customers. int.Parse throws if the claim is missing or not numeric.
                operFileters.ClientId = int.Parse(clientId);
            }

            var paginatedOpers = await _opersRepository.GetOpersAsync(operFileters);

            return Ok(paginatedOpers);
        }

        [HttpGet("{operId:int}")]
        public async Task<IActionResult> GetOper([FromRoute] int operId)
        {
            // A null clientId leaves the lookup unscoped. It is set only for the Customer role.
            int? clientId = null;
            if (User.FindFirstValue(ClaimTypes.Role) == "Customer")
                clientId = int.Parse(User.FindFirstValue(ClaimTypes.NameIdentifier));

            var result = await _opersRepository.GetOperAsync(operId, clientId);

            if (result == null)
                return NotFound();

            return Ok(result);
        }

        [HttpPost]
        [Authorize(Policy = "CustomerOnly")]
        public async Task<IActionResult> CreateOper([FromForm] CreateOrderWithImageRequest request)
        {
            var clientIdClaim = User.FindFirst(ClaimTypes.NameIdentifier)?.Value;
            var clientId = int.Parse(clientIdClaim);

            // ClientId comes from the token, not the form. The remaining fields are copied from
            // the nested OrderRequest.
            var operRequest = new CreateOrderRequest
            {
                ClientId = clientId,
                AddressId = request.OrderRequest.AddressId,
                LocationCode = request.OrderRequest.LocationCode,
                LocationName = request.OrderRequest.LocationName,
                Notes = request.OrderRequest.Notes
            };

            var imageFile = request.Image;

            // The bound image is passed through to the repository unchanged.
            var result = await _opersRepository.CreateOperAsync(operRequest, image: imageFile);

            if (!result.Success)
                return BadRequest(new { message = result.ErrorMessage });

            return Ok(result.Oper);
        }

        [HttpDelete("{operId:int}")]
        public async Task<IActionResult> CancelOrder([FromRoute] int operId, [FromQuery] bool? restoreItemsToCart)
        {
            int? clientId = null;
            if (User.FindFirstValue(ClaimTypes.Role) == "Customer")
                clientId = int.Parse(User.FindFirstValue(ClaimTypes.NameIdentifier));

            // restoreItemsToCart stays null when the query omits it. The result's Status picks the
            // response: 404 and 400 map to those codes, and any other value returns 200. The same
            // result body is sent in every case.
            var results = await _opersRepository.CancelOrderAsync(operId, restoreItemsToCart, clientId);
            if (results.Status == 404)
                return NotFound(results);

            if (results.Status == 400)
                return BadRequest(results);


            return Ok(results);
        }
    }
}
