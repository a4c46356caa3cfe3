/*
 * Reports server health to anonymous callers. The monitor's three-state result is encoded in the
 * HTTP status, and the body always carries the server location and the raw flag.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Melsano.Spa.Api.System;
using Melsano.Spa.Engine.Services;

namespace Melsano.Spa.Engine.Controllers;

[ApiController]
[AllowAnonymous]
[Route("api/system/health")]
public class HealthCheckController : ControllerBase
{
    private readonly IExecutionLocator executionLocator;
    private readonly IHealthMonitor healthMonitor;
    public HealthCheckController(IExecutionLocator executionLocator, IHealthMonitor healthMonitor)
    {
        this.executionLocator = executionLocator;
        this.healthMonitor = healthMonitor;
    }
    [HttpGet]
    public HealthStatus Get()
    {
        var status = healthMonitor.IsHealthy;
        // true maps to 200, false maps to 503, and null maps to 418.
        int httpStatus = status.HasValue ? (status.Value ? StatusCodes.Status200OK : StatusCodes.Status503ServiceUnavailable) : 418;
        var healthStatus = new HealthStatus{ServerName = executionLocator.GetCurrentLocation(), IsHealthy = status};
        // Set on the response directly; the returned object is then written with this status
        // instead of the default 200.
        Response.StatusCode = httpStatus;
        return healthStatus;
    }
}
