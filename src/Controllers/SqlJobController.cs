/*
 * Admin-only HTTP endpoints at api/sql-job that read, create and drop a synchronization job, each
 * by a single call to ISqlJobRepository. The read returns 404 when the repository yields null;
 * create and drop turn any exception into a 500 response.
 */
using api.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace api.Controllers;

[ApiController]
[Route("api/sql-job")]
[Authorize(Policy = "AdminOnly")]
public class SqlJobController : ControllerBase
{
    private readonly ISqlJobRepository _sqlJobRepository;

    public SqlJobController(ISqlJobRepository sqlJobRepository)
    {
        _sqlJobRepository = sqlJobRepository;
    }

    [HttpGet]
    public async Task<IActionResult> GetSyncJob()
    {
        var job = await _sqlJobRepository.GetSqlJobAsync();

        if (job == null)
            return NotFound("Synchronization job not found.");

        return Ok(job);
    }

    /// <summary>
    /// intervalSeconds comes from the query string and is 45 when omitted. Any exception becomes
    /// status 500 with the exception message appended to the body text.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> CreateSyncJob([FromQuery] int intervalSeconds = 45)
    {
        try
        {
            var result = await _sqlJobRepository.CreateSyncJobAsync(intervalSeconds);
            return Ok(result);
        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }
    }

    /// <summary>
    /// Whatever the repository returns on success is sent back with 200; failures follow the same
    /// 500 handling as creation.
    /// </summary>
    [HttpDelete]
    public async Task<IActionResult> DropSyncJob()
    {
        try
        {
            var result = await _sqlJobRepository.DropSyncJobAsync();
            return Ok(result);
        }
        catch (Exception ex)
        {
            return StatusCode(500, "Internal server error: " + ex.Message);
        }
    }
}
