using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Melsano.TelreTo.Site.ClientAppApi.Bio.ManualValidation;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Services.Bio.ManualValidation;

/// <summary>
/// Outcome of resolving a manual validation.
/// </summary>
public enum BioManualValidationResolutionOutcomes {
    /// <summary>
    /// BackToPending is the default value and returns the validation to the queue.
    /// </summary>
    BackToPending = 0,
    Approved,
    Rejected,
    Conflicted
}

public interface IBioManualValidationService {
    /// <summary>
    /// Whether manual validation is enabled for a subscription.
    /// </summary>
    Task<bool> AreManualValidationsEnabledForSubscriptionAsync(Guid subscriptionId);

    /// <summary>
    /// Queues a manual validation for an authentication session.
    /// </summary>
    Task<BioManualValidation> EnqueueAsync(BioAuthenticationSession authentication);

    /// <summary>
    /// Takes the next validation for the analyst; null is returned when nothing is eligible.
    /// </summary>
    Task<BioManualValidationItemModel?> TakeNextAsync(ClaimsPrincipal user, BioManualValidationAnalyst analyst, bool canResolveConflicts);

    /// <summary>
    /// The caller is passed so the verdict can be checked against the analyst who holds the
    /// analysis.
    /// </summary>
    Task RegisterVerdictAsync(ClaimsPrincipal user, Guid analysisId, BioManualValidationAnalysisOutcomes verdict, BioManualValidationAnalyst caller);

    /// <summary>
    /// The caller's own currently-held analysis, or null.
    /// </summary>
    Task<BioManualValidationItemModel?> GetHeldItemAsync(ClaimsPrincipal user, BioManualValidationAnalyst analyst);

    /// <summary>
    /// currentAnalysisId is null when the analyst holds no analysis.
    /// </summary>
    Task<BioManualValidationHeartbeatModel> GetHeartbeatAsync(ClaimsPrincipal user, BioManualValidationAnalyst analyst, Guid? currentAnalysisId);

    /// <summary>Find-or-create for the calling user's analyst profile.</summary>
    Task<BioManualValidationAnalyst> GetOrCreateAnalystAsync(User user);

    Task SetAnalystStatusAsync(BioManualValidationAnalyst analyst, BioManualValidationAnalystStatuses status);

    /// <summary>
    /// The windowId overload ties the status change to a specific analyst window;
    /// EnsureAnalystWindow takes the same identifier.
    /// </summary>
    Task SetAnalystStatusAsync(BioManualValidationAnalyst analyst, BioManualValidationAnalystStatuses status, Guid windowId);

    void EnsureAnalystWindow(BioManualValidationAnalyst analyst, Guid windowId);

    /// <summary>Updates LastSeenAt only. Does not change Status.</summary>
    Task RecordAnalystPollAsync(BioManualValidationAnalyst analyst);

    /// <summary>
    /// Per-observation lazy timeout evaluator for the analyst's held analysis. Returns the reason the held validation was
    /// closed if a timeout fired.
    /// </summary>
    Task<BioManualValidationClosedReasons?> EnforceTimeoutsForHeldItemAsync(BioManualValidationAnalyst analyst);

    /// <summary>
    /// Per-observation lazy timeout evaluator for a session.
    /// </summary>
    Task EnforceTimeoutsForSessionAsync(BioAuthenticationSession session);

    /// <summary>
    /// Closes a validation that was abandoned by the session.
    /// </summary>
    Task AbandonAsync(BioAuthenticationSession session);

    /// <summary>
    /// Polled by the wait screen. The Session's sensitive data is included only when <paramref name="includeSensitiveData"/>
    /// is true. When the session has no manual validation at all, the model is null.
    /// </summary>
    Task<BioSessionManualValidationModel?> GetSessionManualValidationAsync(ClaimsPrincipal user, BioSession session, bool includeSensitiveData);

    /// <summary>
    /// Global sweeper. Expires any validations whose time window has elapsed.
    /// </summary>
    Task ExpireOverdueAsync();
}
