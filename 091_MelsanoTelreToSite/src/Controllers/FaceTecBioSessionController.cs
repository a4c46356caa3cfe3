/*
 * Exposes the public FaceTec endpoints of a biometric session. Configuration and session-token
 * reads pass straight to the FaceTec service with public-API headers. Face-scan and ID-scan posts
 * first load the current bio session from the request context. They then hand the request to the
 * specialized session service chosen by that session's type.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Filters;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.FaceTec;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Controllers;

using Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;
using Melsano.TelreTo.Site.Classes.FaceTec.Configuration;
using Melsano.TelreTo.Site.Classes.FaceTec.SessionToken;

/// <summary>
/// AllowAnonymous switches off the usual authorization, so access rests on the two bio attributes
/// above it.
/// </summary>
[Route("/api/bio/facetec")]
[RequireBioSessionsEnabled]
[RequireBioApiSession]
[AllowAnonymous, ApiController]
public class FaceTecBioSessionController : ControllerBase
{
    private readonly BioService _bioService;
    private readonly FaceTecService _faceTecService;
    private readonly RequestContext _requestContext;
    private readonly IServiceProvider _serviceProvider;

    public FaceTecBioSessionController(
        BioService bioService,
        FaceTecService faceTecService,
        RequestContext requestContext,
        IServiceProvider serviceProvider)
    {
        _bioService = bioService;
        _faceTecService = faceTecService;
        _requestContext = requestContext;
        _serviceProvider = serviceProvider;
    }

    [HttpGet("config")]
    public FaceTecConfigModel PublicGetConfig()
    {
        // The public flavour of the configuration is requested, matching the public headers used
        // for the token.
        return _faceTecService.GetConfig(isPublicApi: true);
    }

    [HttpGet("session-token")]
    public Task<FaceTecSessionTokenResponse> GetSessionToken()
    {
        return _faceTecService.GetSessionTokenAsync(_requestContext.GetFaceTecApiHeaders(isPublicApi: true));
    }

    /// <summary>
    /// Transaction limiting is applied only to this liveness route; the ID-scan route below has no
    /// such attribute.
    /// </summary>
    [HttpPost("liveness-3d")]
    // transaction limiting
    [TransactionLimiting(TransactionTypesV2.FaceTecLiveness)]
    public async Task<FaceTecLiveness3dResponse> ProcessFaceScan3d([FromBody] FaceTecLiveness3dRequest request)
    {
        // The bio session comes from the request's bio API session, and its Type picks which
        // specialized service processes the capture.
        var bioSession = await _bioService.GetBioSessionAsync(_requestContext.BioApiSession);
        var service = _serviceProvider.GetSpecializedBioSessionService(bioSession.Type, false);

        return await service.ProcessFaceTecFaceCaptureAsync(bioSession, request);
    }

    [HttpPost("idscan")]
    public async Task<FaceTecIdScanClientResponse> ProcessIdScan([FromBody] FaceTecIdScanOnlyRequest request)
    {
        // Same dispatch as the liveness route: session type selects the service, which then
        // handles the ID scan.
        var bioSession = await _bioService.GetBioSessionAsync(_requestContext.BioApiSession);
        var service = _serviceProvider.GetSpecializedBioSessionService(bioSession.Type, false);

        return await service.ProcessFaceTecIdScanAsync(bioSession, request);
    }
}
