/*
 * Serves the system information from the injected provider at /api/system/info to anonymous
 * callers; the leading slash makes the route absolute.
 */
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Spa.Engine.Controllers;

[ApiController]
public class SystemInfoController : Controller
{
    private readonly ISystemInfoProvider systemInfoProvider;

    public SystemInfoController(ISystemInfoProvider systemInfoProvider)
    {
        this.systemInfoProvider = systemInfoProvider;
    }

    [AllowAnonymous]
    [HttpGet("/api/system/info")]
    public SystemInfo GetSystemInfo()
    {
        return systemInfoProvider.GetSystemInfo();
    }
}
