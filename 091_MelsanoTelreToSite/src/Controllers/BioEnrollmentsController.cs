/*
 * Exposes HTTP endpoints under api/bio/enrollments for starting a 2D subject enrollment and
 * reading its status. Enroll hands the request to the enrollment service and turns the returned
 * session into a status model. The status endpoint loads an existing enrollment session by id
 * through the shared bio service and checks the caller's permission on that session before
 * building the same status model.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Enrollments;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Filters;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.TelreTo.Site.Controllers;

[Route("api/bio/enrollments")]
[ApiController]
[RequireBioSessionsEnabled]
public class BioEnrollmentsController : ControllerBase
{
    public BioEnrollmentsController(BioService bioService, BioEnrollmentService service, IAuthorizationService authorizationService)
    {
        _bioService = bioService;
        _service = service;
        _authorizationService = authorizationService;
    }

    [HttpPost]
    [RequireNormalSubscription]
    [RequirePermission(Permissions.BioManageSessions)]
    public async Task<BioEnrollmentStatusModel> Enroll(BioEnrollmentRequest request)
    {
        var session = await _service.EnrollSubject2dAsync(request);
        return _service.GetEnrollmentStatus(session);
    }

    [HttpGet("{sessionId}/status")]
    public async Task<BioEnrollmentStatusModel> GetEnrollmentStatus([FromRoute] Guid sessionId)
    {
        var session = await _bioService.GetRequiredBioSessionAsync<BioEnrollmentSession>(sessionId);
        // The permission check targets the loaded session itself, so it can only run after the
        // load. The attribute checks used on Enroll are not applied to this endpoint.
        await _authorizationService.RequirePermissionAsync(User, session, Permissions.BioManageSessions);

        return _service.GetEnrollmentStatus(session);
    }

    private BioService _bioService;
    private BioEnrollmentService _service;
    private IAuthorizationService _authorizationService;
}
