using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.Bio.ManualValidation;
using Melsano.TelreTo.Site.Entities;
using System.Security.Claims;

namespace Melsano.TelreTo.Site.Services.Bio.ManualValidation;


/// <summary>
/// Manual validation: queue mechanics, analyst status machine, timeouts and the SPA reads.
/// </summary>
public interface IBioManualValidationService {
	/// <summary>
	/// The subscription's effective manual-validation setting.
	/// </summary>
	Task<bool> AreManualValidationsEnabledForSubscriptionAsync(Guid subscriptionId);

	/// <summary>
	/// Creates the session's manual validation (idempotent: returns the existing one when there is
	/// one). The caller saves.
	/// </summary>
	Task<BioManualValidation> EnqueueAsync(BioAuthenticationSession authentication);

	/// <summary>
	/// Hands the analyst the next item of the queue, or null when there is none.
	/// </summary>
	Task<BioManualValidationItemModel?> TakeNextAsync(ClaimsPrincipal user, BioManualValidationAnalyst analyst, bool canResolveConflicts);

	/// <summary>
	/// Registers the analyst's verdict on an open analysis: closes the validation instead when its SLA
	/// has expired or the waiting user is gone, otherwise records the verdict and resolves the
	/// validation's status.
	/// </summary>
	Task RegisterVerdictAsync(ClaimsPrincipal user, Guid analysisId, BioManualValidationAnalysisOutcomes verdict, BioManualValidationAnalyst caller);

	/// <summary>
	/// The item the analyst currently holds, if any.
	/// </summary>
	Task<BioManualValidationItemModel?> GetHeldItemAsync(ClaimsPrincipal user, BioManualValidationAnalyst analyst);

	/// <summary>
	/// The analyst's heartbeat: enforces the held item's timeouts and reports the analyst's status,
	/// the current item and, when the item was closed, why.
	/// </summary>
	Task<BioManualValidationHeartbeatModel> GetHeartbeatAsync(ClaimsPrincipal user, BioManualValidationAnalyst analyst, Guid? currentAnalysisId);

	/// <summary>
	/// The user's analyst record, created Online when absent.
	/// </summary>
	Task<BioManualValidationAnalyst> GetOrCreateAnalystAsync(User user);

	/// <summary>
	/// Sets the analyst to <paramref name="status"/>, recording the change. Pausing from Online
	/// releases the held item.
	/// </summary>
	Task SetAnalystStatusAsync(BioManualValidationAnalyst analyst, BioManualValidationAnalystStatuses status);

	/// <summary>
	/// The window-scoped status change: going Online claims the presence for the window; any other
	/// status requires the window to own the presence.
	/// </summary>
	Task SetAnalystStatusAsync(BioManualValidationAnalyst analyst, BioManualValidationAnalystStatuses status, Guid windowId);

	/// <summary>
	/// Throws when another browser window owns the analyst's presence.
	/// </summary>
	void EnsureAnalystWindow(BioManualValidationAnalyst analyst, Guid windowId);

	/// <summary>
	/// Records that the analyst polled.
	/// </summary>
	Task RecordAnalystPollAsync(BioManualValidationAnalyst analyst);

	/// <summary>
	/// Enforces the validation SLA, the waiting user's presence and the response timeout on the
	/// analyst's held item, returning why the item was closed, if it was.
	/// </summary>
	Task<BioManualValidationClosedReasons?> EnforceTimeoutsForHeldItemAsync(BioManualValidationAnalyst analyst);

	/// <summary>
	/// Enforces the validation SLA and the analysts' response timeouts on the session's validation.
	/// Tolerant of concurrency losses.
	/// </summary>
	Task EnforceTimeoutsForSessionAsync(BioAuthenticationSession session);

	/// <summary>
	/// Closes the session's validation as Abandoned, cancelling its open analyses.
	/// </summary>
	Task AbandonAsync(BioAuthenticationSession session);

	/// <summary>
	/// Closes overdue validations and analyses.
	/// </summary>
	Task ExpireOverdueAsync();

	/// <summary>
	/// The manual validation of a session for the session page, or null when there is none.
	/// </summary>
	Task<BioSessionManualValidationModel?> GetSessionManualValidationAsync(ClaimsPrincipal user, BioSession session, bool includeSensitiveData);
}
