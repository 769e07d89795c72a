/*
 * Serves client records. Admins can page and search all clients and switch a client's
 * account-report flag. A customer or an admin can read one client's details. For customers the id
 * always comes from the token, so the route id is ignored for them, while admins read whichever id
 * the route names.
 */
using api.Dtos.AccountReport;
using api.Repositories;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;

namespace api.Controllers
{
    [ApiController]
    [Route("api/clients")]
    public class ClientsController : ControllerBase
    {
        private readonly IClientsRepository _clientsRepository;

        public ClientsController(IClientsRepository clientsRepository)
        {
            _clientsRepository = clientsRepository;
        }

        [HttpGet]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> GetAllClients(
            int pageNumber = 1,
            int pageSize = 10,
            string searchQuery = ""
        )
        {
            // Page 1, size 10 and an empty search are used when the query string omits them; the
            // values are passed to the repository unchanged.
            var clients = await _clientsRepository.GetAllClientsAsync(
                pageNumber,
                pageSize,
                searchQuery
            );
            return Ok(clients);
        }

        [HttpGet("{clientId}")]
        [Authorize(Policy = "CustomerOrAdmin")]
        public async Task<IActionResult> GetClientInfo(int? clientId = null)
        {
            // If Customer, extract from Claim
            string? role =
                User.FindFirst(System.Security.Claims.ClaimTypes.Role)?.Value;

            // If Customer Auth, take ID from token (override clientId parameter)
            if (role == "Customer")
            {
                // A Customer's route id is replaced by the numeric identifier in the token. For
                // example, a customer with identifier 7 who requests /api/clients/12 receives
                // client 7.
                var userIdentifier =
                    User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
                clientId = int.Parse(userIdentifier);
            }

            // If clientId is still null here, GetValueOrDefault passes 0 to the repository.
            var client = await _clientsRepository.GetClientByIdAsync(clientId.GetValueOrDefault());
            if (client == null)
            {
                return NotFound();
            }

            return Ok(client);
        }

        [HttpPut("{clientId}/account-report")]
        [Authorize(Policy = "AdminOnly")]
        public async Task<IActionResult> UpdateAccountReportPower(
            int clientId,
            [FromBody] UpdateAccountReportPowerDto updateDto
        )
        {
            var updatedClient = await _clientsRepository.UpdateClientAccountReportPower(
                clientId,
                updateDto.HasAccountReport
            );
            // A null result from the repository is treated as an unknown client and answered with
            // 404.
            if (updatedClient == null)
            {
                return NotFound();
            }

            return Ok(updatedClient);
        }
    }
}
