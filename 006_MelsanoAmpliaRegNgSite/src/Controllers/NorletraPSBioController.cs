/*
 * Forwards a raw biometrics evaluation request for one registration authority to the PSBio
 * service. It first checks ManageBiometricsClnServer on that subscription, then returns the result
 * the service builds.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Permissions = Melsano.AmpliaRegNg.Api.Permissions;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
public class NorletraPSBioController(INorletraPSBioService norletraPSBioService,
    IResourceLoader resourceLoader,
    IAuthorizationService authorizationService)
    : ControllerBase
{
    private readonly INorletraPSBioService norletraPSBioService = norletraPSBioService;
    private readonly IResourceLoader resourceLoader = resourceLoader;
    private readonly IAuthorizationService authorizationService = authorizationService;

    /// <summary>
    /// The route is absolute and the class has no Route attribute, so this path is the full URL.
    /// raId names the subscription the permission is checked against.
    /// </summary>
    [HttpPost("/api/registration-authorities/{raId}/biometrics-evaluation")]
    public async Task<IActionResult> EvaluateBiometrics(Guid raId)
    {
        await authorizationService.RequirePermissionAsync(User, new SubscriptionSpecifier(raId), Permissions.ManageBiometricsClnServer);

        using MemoryStream ms = new();
        // The whole body is buffered into memory before the service sees it, so the body size
        // bounds memory use for the request.
        await Request.Body.CopyToAsync(ms);

        byte[] data = ms.ToArray();
        string? contentType = Request.Headers["Content-Type"].ToString();

        return await norletraPSBioService.EvaluateBiometricsAsync(data, contentType);
    }
}
