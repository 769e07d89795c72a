/*
 * Admin-only endpoint at api/users whose single GET passes on whatever IUserService.GetWebUser
 * returns, with no not-found check.
 */
using api.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace api.Controllers;

[ApiController]
[Route("api/users")]
[Authorize(Policy = "AdminOnly")]
public class UsersController : ControllerBase
{
    private readonly IUserService _userService;
    public UsersController(IUserService userService)
    {
        _userService = userService;
    }

    [HttpGet]
    public async Task<IActionResult> GetWebUser()
    {
        var user= await _userService.GetWebUser();
        return Ok(user);
    }
}
