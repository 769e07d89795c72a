/*
 * Returns the signed-in customer's account report, using query-string filters but always taking
 * the client id from the caller's token.
 */
using System.Security.Claims;
using api.Dtos.AccountReport;
using api.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers;

[ApiController]
[Route("api/account-report")]
[Authorize(Policy = "CustomerOnly")]
public class AccountReportController : ControllerBase
{
    private readonly IAccountReportRepository _repository;

    public AccountReportController(IAccountReportRepository repository)
    {
        _repository = repository;
    }

    [HttpGet]
    public async Task<IActionResult> GetAccountReport([FromQuery] AccountReportQuery query)
    {
        var clientIdClaim = User.FindFirst(ClaimTypes.NameIdentifier)?.Value;
        // This overwrites any ClientId sent in the query, so a customer cannot ask for another
        // client's report; int.Parse throws if the claim is missing or not numeric.
        query.ClientId = int.Parse(clientIdClaim);

        var result = await _repository.GetAccountReportAsync(query);

        return Ok(result);
    }
}
