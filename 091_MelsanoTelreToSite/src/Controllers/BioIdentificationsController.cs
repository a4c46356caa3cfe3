/*
 * Exposes HTTP endpoints for starting a biometric identification and polling its status. Starting
 * delegates to the identification service and reports the new session's status immediately. The
 * status endpoint loads the session typed as an identification session, checks manage permission
 * on it, and then builds the same status model, so both endpoints return one shape.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Filters;
using Melsano.TelreTo.Site.Services.Bio;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Melsano.TelreTo.Api.Bio.Identifications;
using Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;
using Melsano.Spa.Engine.Authorization;

namespace Melsano.TelreTo.Site.Controllers;

[Route("api/bio/identifications")]
[ApiController]
[RequireBioSessionsEnabled]
public class BioIdentificationsController : ControllerBase
{
    public BioIdentificationsController(BioService bioService, IAuthorizationService authorizationService, BioIdentificationService service)
    {
        _bioService = bioService;
        _authorizationService = authorizationService;
        _service = service;
    }

    [HttpPost]
    [RequireNormalSubscription]
    [RequirePermission(Permissions.BioManageSessions)]
    public async Task<BioIdentificationStatusModel> Identify(BioIdentificationRequest request)
    {
        var session = await _service.IdentifyAsync(request);
        return _service.GetIdentificationStatus(session);
    }

    [HttpGet("{sessionId}/status")]
    public async Task<BioIdentificationStatusModel> GetStatus(Guid sessionId)
    {
        // Loading with the identification session type ties the id to that kind of session. How a
        // different kind of session is handled is left to the bio service.
        var session = await _bioService.GetRequiredBioSessionAsync<BioIdentificationSession>(sessionId);
        await _authorizationService.RequirePermissionAsync(User, session, Permissions.BioManageSessions);

        return _service.GetIdentificationStatus(session);
    }

    private BioService _bioService;
    private IAuthorizationService _authorizationService;
    private BioIdentificationService _service;
}
