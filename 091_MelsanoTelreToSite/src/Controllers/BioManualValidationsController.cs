/*
 * Serves the analyst side of manual validation: setting status, sending heartbeats, taking the
 * next item and registering a verdict. Every action first resolves the caller through
 * requireCallerAsync, then reads a required window id from the request headers and gets or creates
 * the analyst record for that user. The heartbeat, take-next and verdict actions then check the
 * window against the analyst through EnsureAnalystWindow before doing their work. SetAnalystStatus
 * skips that check and passes the window id to the service instead.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.Bio.ManualValidation;
using Melsano.TelreTo.Site.Filters;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio.ManualValidation;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Melsano.TelreTo.Site.Controllers;

[RequireBioManualValidationEnabled]
[RequirePermission(Permissions.BioManualValidationAnalyst, true)]
[ApiController]
[Route("api/bio/manual-validations")]
public class BioManualValidationsController : ControllerBase
{
    private readonly RequestContext _requestContext;
    private readonly IAuthorizationService _authorizationService;
    private readonly IBioManualValidationService _bioManualValidationService;

    public BioManualValidationsController(RequestContext requestContext,
        IAuthorizationService authorizationService,
        IBioManualValidationService bioManualValidationService)
    {
        _requestContext = requestContext;
        _authorizationService = authorizationService;
        _bioManualValidationService = bioManualValidationService;
    }

    /// <summary>
    /// The caller and whether they hold the conflict-resolution role.
    /// </summary>
    private async Task<(Entities.User User, bool CanResolveConflicts)> requireCallerAsync()
    {
        // Any agent that is not an Entities.User, including a null agent, fails here with
        // InsufficientPrivileges before the authorization check runs.
        var user = _requestContext.Agent as Entities.User
            ?? throw new Classes.ApiException(ErrorCodesV2.InsufficientPrivileges,
                "Only a user account can act as a manual validation analyst.");
        // The resolution permission is checked against the root subscription. A failed check does
        // not throw; it only sets CanResolveConflicts to false, and TakeNext passes that value on.
        var auth = await _authorizationService.AuthorizeAsync(_requestContext.User, SubscriptionSpecifier.Root,
            Policies.FormatPolicyName(Permissions.BioManualValidationAnalystResolution, true));
        return (user, auth.Succeeded);
    }

    /// <summary>
    /// Moves the caller's analyst between active and break. Only these two
    /// statuses can be set here.
    /// </summary>
    [HttpPut("analyst/status")]
    public async Task SetAnalystStatus(BioManualValidationAnalystStatusRequest request)
    {
        // The status is validated before the caller is resolved, so an unsupported status is
        // rejected even when the agent is not a user.
        if (request.Status != BioManualValidationAnalystStatuses.Online
            && request.Status != BioManualValidationAnalystStatuses.Paused)
        {
            throw new Classes.ApiException(ErrorCodesV2.InvalidBioManualValidationValue,
                $"'{request.Status}' is not a status an analyst can set directly.");
        }

        var (user, _) = await requireCallerAsync();
        var windowId = Classes.Bio.BioManualValidationWindow.GetRequired(Request.Headers);
        var analyst = await _bioManualValidationService.GetOrCreateAnalystAsync(user);
        await _bioManualValidationService.SetAnalystStatusAsync(analyst, request.Status, windowId);
    }

    [HttpPost("analyst/heartbeats")]
    public async Task<BioManualValidationHeartbeatModel> RecordHeartbeat(
        [FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] BioManualValidationHeartbeatRequest? request = null)
    {
        var (user, _) = await requireCallerAsync();
        var windowId = Classes.Bio.BioManualValidationWindow.GetRequired(Request.Headers);
        var analyst = await _bioManualValidationService.GetOrCreateAnalystAsync(user);
        // The window check runs both before and after the poll is recorded, so it also applies to
        // the analyst state as it stands after RecordAnalystPollAsync.
        _bioManualValidationService.EnsureAnalystWindow(analyst, windowId);
        await _bioManualValidationService.RecordAnalystPollAsync(analyst);
        _bioManualValidationService.EnsureAnalystWindow(analyst, windowId);
        return await _bioManualValidationService.GetHeartbeatAsync(_requestContext.User, analyst, request?.CurrentAnalysisId);
    }

    /// <summary>
    /// Fetches the analyst's next item, or 204 if there is none.
    /// </summary>
    [HttpPost("analyses")]
    public async Task<ActionResult<BioManualValidationItemModel>> TakeNext()
    {
        var (user, canResolveConflicts) = await requireCallerAsync();
        var windowId = Classes.Bio.BioManualValidationWindow.GetRequired(Request.Headers);
        var analyst = await _bioManualValidationService.GetOrCreateAnalystAsync(user);
        _bioManualValidationService.EnsureAnalystWindow(analyst, windowId);
        var item = await _bioManualValidationService.TakeNextAsync(_requestContext.User, analyst, canResolveConflicts);
        // A null item becomes 204 No Content; otherwise the model converts implicitly to an
        // ActionResult with status 200.
        return item == null ? NoContent() : item;
    }

    [HttpPost("analyses/{id}/verdict")]
    public async Task RegisterVerdict(Guid id, BioManualValidationVerdictRequest request)
    {
        var (user, _) = await requireCallerAsync();
        var windowId = Classes.Bio.BioManualValidationWindow.GetRequired(Request.Headers);
        var analyst = await _bioManualValidationService.GetOrCreateAnalystAsync(user);
        _bioManualValidationService.EnsureAnalystWindow(analyst, windowId);
        // The verdict applies to the analysis id taken from the route, and the conflict-resolution
        // flag from requireCallerAsync is not used here.
        await _bioManualValidationService.RegisterVerdictAsync(_requestContext.User, id, request.Verdict, analyst);
    }
}
