/*
 * Runs a queue in which people review biometric authentication sessions by hand. EnqueueAsync adds
 * a Pending validation for a session, and the caller saves it. TakeNextAsync gives an Online
 * analyst an open analysis in one of two analyst slots, or gives a Conflicted item to a manager in
 * a third slot. RegisterVerdictAsync closes that analysis and resolves the validation. Heartbeats,
 * session calls and the ExpireOverdueAsync sweep close analyses that went unanswered and
 * validations that expired or were abandoned. All methods share one AppDbContext change tracker.
 * After a concurrency loss they reload the affected entities and detach unsaved analyst
 * status-change rows, so that a later save cannot write them.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio.Settings;
using Melsano.TelreTo.Site.ClientAppApi.Bio.ManualValidation;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RT.Comb;
using System.Security.Claims;

namespace Melsano.TelreTo.Site.Services.Bio.ManualValidation;

/// <summary>
/// Manual validation: queue mechanics, analyst status machine, timeouts, the verdict loop
/// and the SPA reads.
/// </summary>
public partial class BioManualValidationService : IBioManualValidationService {
	private readonly ILogger<BioManualValidationService> logger;
	private readonly IOptions<BioConfig> bioConfig;
	private readonly ITimeProvider timeProvider;
	private readonly ICombProvider combProvider;
	private readonly AppDbContext dbContext;
	private readonly BioSessionsRepository bioSessionsRepository;
	private readonly BioSubjectsRepository bioSubjectsRepository;
	private readonly BioLivenessService bioLivenessService;
	private readonly BioSensitiveDataService bioSensitiveDataService;
	private readonly SubscriptionCache subscriptionCache;
	private readonly IAuthorizationService authorizationService;

	/// <summary>
	/// TakeNextAsync loads at most this many queue items per call. If all of them are refused by
	/// permission or lost to races, the call returns null even when older or further items exist.
	/// </summary>
	private const int MaxCandidates = 5;
	/// <summary>
	/// Each of the two passes in ExpireOverdueAsync handles at most this many rows per run. Any
	/// overdue rows beyond that wait for the next run.
	/// </summary>
	private const int MaxSweepItems = 500;
	/// <summary>
	/// The verdict loop runs with attempt 0, 1 and 2. The retry filter `attempt &lt; 2` catches
	/// conflicts on attempts 0 and 1. A conflict on attempt 2 falls through to the final catch,
	/// which maps the winner's status to an exception.
	/// </summary>
	private const int MaxVerdictAttempts = 3;  // first attempt + up to 2 retries on concurrency conflicts
	/// <summary>
	/// Analyst analyses use slot numbers 1 and 2. TakeNextAsync fills the lowest free one, and its
	/// query hands out Pending or InAnalysis items only while fewer than this many analyses hold a
	/// slot.
	/// </summary>
	internal const int AnalystSlots = 2;
	/// <summary>
	/// The manager's analysis of a Conflicted item uses slot 3, so it never shares a number with
	/// the two analyst slots.
	/// </summary>
	private const int ManagerSlot = AnalystSlots + 1;


	public BioManualValidationService(
		ILogger<BioManualValidationService> logger,
		IOptions<BioConfig> bioConfig,
		ITimeProvider timeProvider,
		ICombProvider combProvider,
		AppDbContext dbContext,
		BioSessionsRepository bioSessionsRepository,
		BioSubjectsRepository bioSubjectsRepository,
		BioLivenessService bioLivenessService,
		BioSensitiveDataService bioSensitiveDataService,
		SubscriptionCache subscriptionCache,
		IAuthorizationService authorizationService
	) {
		this.logger = logger;
		this.bioConfig = bioConfig;
		this.timeProvider = timeProvider;
		this.combProvider = combProvider;
		this.dbContext = dbContext;
		this.bioSessionsRepository = bioSessionsRepository;
		this.bioSubjectsRepository = bioSubjectsRepository;
		this.bioLivenessService = bioLivenessService;
		this.bioSensitiveDataService = bioSensitiveDataService;
		this.subscriptionCache = subscriptionCache;
		this.authorizationService = authorizationService;
	}


	/// <inheritdoc />
	public async Task<bool> AreManualValidationsEnabledForSubscriptionAsync(Guid subscriptionId) {
		var subscription = await subscriptionCache.GetAsync(subscriptionId);
		return bioConfig.Value.ManualValidation.IsEnabledFor(subscription);
	}


	/// <inheritdoc />
	public async Task<BioManualValidation> EnqueueAsync(BioAuthenticationSession authentication) {
		// idempotent
		await bioSessionsRepository.LoadManualValidationAsync(authentication);
		// The validation is loaded first, so a repeated call returns the same entity instead of
		// adding a second row for the session.
		if (authentication.ManualValidation != null) {
			return authentication.ManualValidation;
		}

		// The subject is needed only for the subscription check below. It is loaded only when the
		// navigation is not already filled.
		if (authentication.Subject == null) {
			await dbContext.Entry(authentication).Reference(a => a.Subject).LoadAsync();
		}
		// A session whose subject belongs to another subscription is refused before anything is
		// added to the context.
		if (authentication.Subject.SubscriptionId != authentication.SubscriptionId) {
			throw new ApiException(
				ErrorCodesV2.BioMixingSubscriptionsNotAllowed,
				$"Mixing subscriptions is not allowed. Session subscription: {authentication.SubscriptionId}, Subject subscription: {authentication.Subject.SubscriptionId}"
			);
		}

		var now = timeProvider.Now;
		// A new validation starts Pending with no verdicts. Its id comes from the COMB provider,
		// which gives time-ordered GUIDs.
		var validation = new BioManualValidation {
			Id = combProvider.Create(),
			SubscriptionId = authentication.SubscriptionId,
			BioSessionId = authentication.Id,
			DateEnqueued = now,
			Status = BioManualValidationStatuses.Pending,
			VerdictsCount = 0,
		};

		// The validation is set on the navigation and tracked as Added, so the caller's
		// SaveChangesAsync inserts it. A second call on the same context finds ManualValidation
		// already set and returns it.
		authentication.ManualValidation = validation;
		await dbContext.BioManualValidations.AddAsync(validation);
		// saved by the caller
		return validation;
	}


	/// <summary>
	/// Builds a filter that runs in the database, for items that may still be served. Worked
	/// example with ValidationTimeout 10 min, AbandonmentTimeout 2 min, a grace of 1 min and now at
	/// 12:00: items enqueued before 11:49 are dropped. Items whose main heartbeat and enqueue time
	/// are both before 11:57 are also dropped.
	/// </summary>
	private static IQueryable<BioManualValidation> whereServableInQueue(IQueryable<BioManualValidation> source, BioManualValidationSettings settings, DateTimeOffset now) {
		// Both cutoffs are turned into UTC DateTime values because the query compares them against
		// the stored *Utc columns.
		var abandonmentCutoffUtc = getAbandonmentCutoff(settings, now).UtcDateTime;
		var validationTimeoutCutoffUtc = (now - settings.ValidationTimeout - settings.TimeoutGracePeriod).UtcDateTime;
		// The stored code is computed outside the expression, so the query compares connection
		// type codes directly.
		var auxiliaryCode = EnumEncoding.GetCode(BioSessionConnectionTypes.Auxiliary);
		// enabled state — per-subscription override with the settings' default
		source = settings.DefaultEnabledOnSubscriptions
			? source.Where(v => v.Subscription!.BioManualValidationsEnabled != false)
			: source.Where(v => v.Subscription!.BioManualValidationsEnabled == true);
		// The query repeats the subject/subscription guard from EnqueueAsync and keeps only
		// sessions that have not ended. A session with no non-auxiliary connection has no
		// heartbeat to compare, so only its enqueue time can keep it in the queue. The SLA bound
		// is inclusive, which matches the strict `>` in isValidationExpired.
		return source
			.Where(v => v.Session!.Subject!.SubscriptionId == v.SubscriptionId)
			.Where(v => v.Session!.DateEndedUtc == default)
			// the waiting user is still present, or the item was enqueued within the abandonment window
			.Where(v => v.Session!.Connections!.Where(c => c.TypeCode != auxiliaryCode).Select(c => c.LastHeartbeatUtc).FirstOrDefault() >= abandonmentCutoffUtc || v.DateEnqueuedUtc >= abandonmentCutoffUtc)
			.Where(v => v.DateEnqueuedUtc >= validationTimeoutCutoffUtc);
	}

	/// <summary>
	/// The permission is checked against the validation itself, so it is decided per item and its
	/// subscription. The cached subscription is read first, and its value is not used here.
	/// </summary>
	private async Task requireItemPermissionAsync(ClaimsPrincipal user, BioManualValidation validation) {
		await subscriptionCache.GetAsync(validation.SubscriptionId);
		await authorizationService.RequirePermissionAsync(user, validation, Permissions.PickBioManualValidation);
	}

	/// <summary>
	/// Turns only ForbiddenException into false, so callers can skip or release the item. Any other
	/// exception propagates.
	/// </summary>
	private async Task<bool> mayWorkItemAsync(ClaimsPrincipal user, BioManualValidation validation) {
		try {
			await requireItemPermissionAsync(user, validation);
			return true;
		} catch (ForbiddenException) {
			return false;
		}
	}

	/// <summary>
	/// A check at the caller level, against the analyst record. It is separate from the per-item
	/// check in requireItemPermissionAsync.
	/// </summary>
	private async Task requireCallerPermissionAsync(ClaimsPrincipal user, BioManualValidationAnalyst analyst) {
		await authorizationService.RequirePermissionAsync(user, analyst, Permissions.PickBioManualValidation);
	}


	/// <summary>
	/// Closes a held item whose holder may no longer work items of the subscription. Best-effort:
	/// a concurrency loss only reloads the affected entities.
	/// </summary>
	private async Task releaseHeldItemWithoutPermissionAsync(BioManualValidationAnalysis openAnalysis, BioManualValidation validation, BioManualValidationAnalyst analyst) {
		// The analysis is closed as Cancelled, but the analyst's status is left as it is, unlike
		// the timeout and pause releases. A concurrency loss is absorbed after the reload and is
		// not rethrown.
		logger.LogWarning("Manual validation {ValidationId} of subscription {SubscriptionId} released from analyst {AnalystId}: the analyst may no longer work items of that subscription.", validation.Id, validation.SubscriptionId, analyst.Id);
		await releaseHeldAnalysisAsync(openAnalysis, validation, timeProvider.Now, BioManualValidationAnalysisOutcomes.Cancelled);
		try {
			await dbContext.SaveChangesAsync();
		} catch (DbUpdateConcurrencyException) {
			await reloadAfterConcurrencyLossAsync(validation, [openAnalysis], analyst);
		}
	}


	/// <inheritdoc />
	public async Task RegisterVerdictAsync(ClaimsPrincipal user, Guid analysisId, BioManualValidationAnalysisOutcomes verdict, BioManualValidationAnalyst caller) {
		// Only the three real verdicts are accepted. NoResponse, Cancelled and PausedByAnalyst are
		// set only by the release and timeout paths.
		if (verdict is not (BioManualValidationAnalysisOutcomes.Approved or BioManualValidationAnalysisOutcomes.Rejected or BioManualValidationAnalysisOutcomes.NotSure)) {
			throw new ApiException(ErrorCodesV2.BioInvalidManualValidationVerdict, $"'{verdict}' is not a verdict an analyst or manager can register.");
		}
		await requireCallerPermissionAsync(user, caller);
		// The lookup is restricted to the caller's own analyst id, so another analyst's analysis
		// id reads as not found. Session connections are loaded for the abandonment check and
		// sibling analyses for the resolution. The split query keeps the two collection includes
		// from multiplying rows.
		var analysis = await dbContext.BioManualValidationAnalyses
			.Include(a => a.Validation!)
				.ThenInclude(v => v.Session!)
					.ThenInclude(s => s.Connections)
			.Include(a => a.Validation!)
				.ThenInclude(v => v.Analyses)
			.AsSplitQuery()
			.FirstOrDefaultAsync(a => a.Id == analysisId && a.AnalystId == caller.Id);
		if (analysis is null) {
			throw new ApiException(ErrorCodesV2.BioManualValidationAnalysisNotFound, "The analysis was not found.");
		}

		// An analysis that is already closed reports the validation's status. Expired and
		// Abandoned get their own error codes, and any other status reads as not found.
		if (!analysis.IsOpen) {
			throw mapValidationStatusToApiException(analysis.Validation!.Status);
		}

		// the holder may no longer work items of this subscription — the verdict is refused and the
		// still-held analysis released
		if (!await mayWorkItemAsync(user, analysis.Validation!)) {
			await releaseHeldItemWithoutPermissionAsync(analysis, analysis.Validation!, caller);
			throw new ApiException(ErrorCodesV2.BioManualValidationAnalysisNotFound, "The analysis is no longer open for this analyst.");
		}

		var validation = analysis.Validation!;
		var settings = bioConfig.Value.ManualValidation;
		var now = timeProvider.Now;

		// Expiry is checked before abandonment. Either one closes the validation, cancels every
		// open analysis including the caller's, saves, and then throws, so the verdict itself is
		// never recorded. A conflict during that save is turned into the winning writer's status
		// error instead.
		if (isValidationExpired(validation, settings, now)) {
			await closeValidationTerminallyAsync(validation, BioManualValidationStatuses.Expired);
			await saveOrThrowMappedConcurrencyErrorAsync(analysisId);
			throw new ApiException(ErrorCodesV2.BioManualValidationSlaExpired, "The validation's SLA has expired.");
		}
		if (isSessionAbandoned(validation, settings, now)) {
			await closeValidationTerminallyAsync(validation, BioManualValidationStatuses.Abandoned);
			await saveOrThrowMappedConcurrencyErrorAsync(analysisId);
			throw new ApiException(ErrorCodesV2.BioWaitingUserNoLongerPresent, "The waiting user is no longer present.");
		}

		// Each pass applies the verdict again to entities that were reloaded after a lost save.
		// The loop exits only through the break after a successful save or through a throw.
		for (var attempt = 0; ; attempt++) {
			analysis.Outcome = verdict;
			analysis.DateEnded = now;
			// Incrementing on every attempt does not double-count, because the reload after a
			// conflict restores the stored VerdictsCount before the next pass.
			validation.VerdictsCount++;

			// the fresh verdict joined to the verdicts of the OTHER analyses — this analysis already
			// holds its new outcome, so it's excluded by id to avoid double-counting
			var verdicts = validation.Analyses!
				.Where(a => a.Id != analysis.Id
					&& a.Outcome is BioManualValidationAnalysisOutcomes.Approved or BioManualValidationAnalysisOutcomes.Rejected or BioManualValidationAnalysisOutcomes.NotSure
				)
				.OrderBy(a => a.DateEndedUtc)
				.Select(a => a.Outcome!.Value)
				.Append(verdict)
				.ToList();
			// The resolver gets the other analyses' real verdicts in the order they ended, with
			// the new verdict last. For example, an earlier Approved from slot 1 followed by
			// Rejected now gives [Approved, Rejected]. It also gets the caller's role and the
			// conflict-resolution settings.
			var resolution = BioManualValidationResolver.Resolve(settings.ManagerConflictResolution, analysis.Role, verdicts);

			// This is computed after the caller's analysis received its outcome. It tells the
			// status mapping whether the review continues, together with whether the session has
			// ended.
			var reviewOpenAfter = validation.Analyses!.Any(a => a.IsOpen);
			validation.Status = BioManualValidationResolver.MapResolutionToValidationStatus(resolution, reviewOpenAfter, validation.Session!.IsEnded);
			// A Conflicted result records DateConflicted the first time only. Later passes and
			// releases keep the original timestamp.
			markConflicted(validation, now);
			// A terminal status stamps the resolution time and cancels any analysis still open, so
			// no slot stays held on a closed validation.
			if (validation.IsTerminal) {
				validation.DateResolved = now;
				if (reviewOpenAfter) {
					logger.LogWarning("Sibling analysis open at terminal resolution of manual validation {ValidationId} - unreachable by design.", validation.Id);
				}
				cancelOpenAnalyses(validation, now);
			}

			// When a conflict occurs with attempts left, the graph is reloaded. If the other
			// writer closed the caller's analysis or ended the validation, the mapped error is
			// thrown instead of retrying.
			try {
				await dbContext.SaveChangesAsync();
				break;
			} catch (DbUpdateConcurrencyException) when (attempt < MaxVerdictAttempts - 1) {
				await reloadValidationGraphAsync(validation);
				if (!analysis.IsOpen || validation.IsTerminal) {
					throw mapValidationStatusToApiException(validation.Status);
				}
				// still open — the resolution runs again
			} catch (DbUpdateConcurrencyException) {
				// On the last allowed attempt, the winner's validation status is read without
				// tracking and turned into the exception.
				var error = await resolveVerdictConcurrencyLossAsync(analysisId);
				throw error;
			}
		}
	}
	/// <summary>
	/// The stored codes of the three real verdicts, for use in SQL `Contains` filters. Items an
	/// analyst only let time out, paused or had cancelled do not count as judged.
	/// </summary>
	internal static readonly string[] RealVerdictOutcomeCodes = new[] {
		EnumEncoding.GetCode(BioManualValidationAnalysisOutcomes.Approved),
		EnumEncoding.GetCode(BioManualValidationAnalysisOutcomes.Rejected),
		EnumEncoding.GetCode(BioManualValidationAnalysisOutcomes.NotSure),
	};

	/// <inheritdoc />
	public async Task<BioManualValidationItemModel?> GetHeldItemAsync(ClaimsPrincipal user, BioManualValidationAnalyst analyst) {
		// The caller's permission is required before any held item is looked up or returned.
		await requireCallerPermissionAsync(user, analyst);
		var openAnalysis = await findOpenAnalysisWithValidationAsync(analyst);
		// Passing false builds the full model with photos. An item whose subscription the user may
		// no longer work is released, and null is returned.
		return (openAnalysis == null) ? null : await getHeldItemModelAsync(user, openAnalysis, analyst, false);
	}


	/// <inheritdoc />
	public async Task<BioManualValidationHeartbeatModel> GetHeartbeatAsync(ClaimsPrincipal user, BioManualValidationAnalyst analyst, Guid? currentAnalysisId) {
		// Timeouts are enforced first. When they close the held item, the permission check and the
		// item lookups are skipped, and only the reason is reported.
		var (closedReason, openAnalysis) = await enforceTimeoutsForHeldItemAsync(analyst);

		BioManualValidationItemModel? current = null;
		if (closedReason == null) {
			await requireCallerPermissionAsync(user, analyst);
			// After a concurrency loss during enforcement, the returned analysis holds reloaded
			// values and may now be closed, so the open analysis is searched for again.
			if (openAnalysis != null && !openAnalysis.IsOpen) {
				openAnalysis = await findOpenAnalysisWithValidationAsync(analyst);
			}
			if (openAnalysis != null) {
				// the item the client already shows needs only identity and timing
				current = await getHeldItemModelAsync(user, openAnalysis, analyst, openAnalysis.Id == currentAnalysisId);
			}
			// The client still shows an item that is no longer current, so the reason it closed is
			// looked up. It stays null when the item ended with a verdict, a pause or a permission
			// release.
			if (current == null && currentAnalysisId.HasValue) {
				closedReason = await getClosedReasonAsync(analyst, currentAnalysisId.Value);
			}
		}
		return new BioManualValidationHeartbeatModel {
			AnalystStatus = analyst.Status,
			Current = current,
			CurrentClosed = closedReason.HasValue ? new BioManualValidationClosedItemModel { Reason = closedReason.Value } : null,
		};
	}

	/// <summary>
	/// An open analysis is one with no stored outcome code. No order is needed, because
	/// TakeNextAsync returns the held item instead of giving out a second one.
	/// </summary>
	private async Task<BioManualValidationAnalysis?> findOpenAnalysisWithValidationAsync(BioManualValidationAnalyst analyst) {
		return await dbContext.BioManualValidationAnalyses
			.Include(a => a.Validation!)
			.FirstOrDefaultAsync(a => a.AnalystId == analyst.Id && a.OutcomeCode == null)
		;
	}

	/// <summary>
	/// The item permission is checked on every read, so losing access releases the held item the
	/// next time it is read and yields null.
	/// </summary>
	private async Task<BioManualValidationItemModel?> getHeldItemModelAsync(ClaimsPrincipal user, BioManualValidationAnalysis openAnalysis, BioManualValidationAnalyst analyst, bool identityAndTimingOnly) {
		var validation = openAnalysis.Validation!;
		if (!await mayWorkItemAsync(user, validation)) {
			await releaseHeldItemWithoutPermissionAsync(openAnalysis, validation, analyst);
			return null;
		}
		if (identityAndTimingOnly) {
			return new BioManualValidationItemModel {
				AnalysisId = openAnalysis.Id,
				ValidationId = validation.Id,
				SubscriptionId = validation.SubscriptionId,
				Role = openAnalysis.Role,
				DateEnqueued = validation.DateEnqueued,
				RemainingTime = getRemainingTime(validation, openAnalysis, bioConfig.Value.ManualValidation, timeProvider.Now),
			};
		}
		return await buildItemModelAsync(validation, openAnalysis, analyst, logMissingPhotos: false);
	}

	/// <summary>
	/// Reads only the caller's own closed analysis. NoResponse maps directly. Cancelled maps to
	/// Expired or Abandoned only when the validation ended that way. A Cancelled release for lost
	/// permission leaves the validation Pending, InAnalysis or Conflicted, so it yields null, as do
	/// verdicts and pauses.
	/// </summary>
	private async Task<BioManualValidationClosedReasons?> getClosedReasonAsync(BioManualValidationAnalyst analyst, Guid analysisId) {
		var analysis = await dbContext.BioManualValidationAnalyses
			.Where(a => a.Id == analysisId && a.AnalystId == analyst.Id && a.OutcomeCode != null)
			.Select(a => new { a.OutcomeCode, ValidationStatusCode = a.Validation!.StatusCode })
			.FirstOrDefaultAsync();
		if (analysis == null) return null;
		var outcome = EnumEncoding.GetValue<BioManualValidationAnalysisOutcomes>(analysis.OutcomeCode!.Trim());
		if (outcome==BioManualValidationAnalysisOutcomes.NoResponse) return BioManualValidationClosedReasons.NoResponse;
		if (outcome==BioManualValidationAnalysisOutcomes.Cancelled) {
			var status = EnumEncoding.GetValue<BioManualValidationStatuses>(analysis.ValidationStatusCode!.Trim());
			return status switch {
				BioManualValidationStatuses.Expired => BioManualValidationClosedReasons.Expired,
				BioManualValidationStatuses.Abandoned => BioManualValidationClosedReasons.Abandoned,
				_ => null,
			};
		}
		return null;
	}


	/// <inheritdoc />
	public async Task<BioManualValidationAnalyst> GetOrCreateAnalystAsync(User user) {
		// An existing record is returned as it is. A new analyst starts Online, with a
		// status-change row whose from-status is null.
		var analyst = await dbContext.BioManualValidationAnalysts.FirstOrDefaultAsync(a => a.UserId == user.Id);
		if (analyst != null) {
			return analyst;
		}

		var now = timeProvider.Now;
		analyst = new BioManualValidationAnalyst {
			Id = combProvider.Create(),
			UserId = user.Id,
			Status = BioManualValidationAnalystStatuses.Online,
			DateStatusChanged = now,
			DateLastPoll = now,
		};
		await dbContext.BioManualValidationAnalysts.AddAsync(analyst);
		var change = addAnalystStatusChange(analyst.Id, null, analyst.Status, BioManualValidationAnalystStatusChangeReasons.AnalystAction, now);
		// If a concurrent request inserted the same user's analyst first, the unique violation is
		// caught. Both of this call's Added entities are detached so no later save retries them,
		// and the stored record is read instead.
		try {
			await dbContext.SaveChangesAsync();
		} catch (DbUpdateException exception) when (EngineUtil.IsUniqueViolationSqlException(exception)) {
			// a concurrent request of this user created it — detach ours and take theirs
			dbContext.Entry(change).State = EntityState.Detached;
			dbContext.Entry(analyst).State = EntityState.Detached;
			analyst = await dbContext.BioManualValidationAnalysts.FirstAsync(a => a.UserId == user.Id);
		}
		return analyst;
	}


	/// <inheritdoc />
	public async Task SetAnalystStatusAsync(BioManualValidationAnalyst analyst, BioManualValidationAnalystStatuses status) {
		// An unchanged status returns early. This also keeps addAnalystStatusChange from throwing
		// on an equal from and to.
		if (analyst.Status == status) {
			return;
		}
		// "Paused" from Online releases the held item
		if (analyst.Status == BioManualValidationAnalystStatuses.Online && status == BioManualValidationAnalystStatuses.Paused) {
			await pauseReleasingHeldItemAsync(analyst);
			return;
		}
		// Every change other than pausing from Online only updates the analyst and adds a
		// status-change row.
		var now = timeProvider.Now;
		var previousStatus = analyst.Status;
		analyst.Status = status;
		analyst.DateStatusChanged = now;
		var change = addAnalystStatusChange(analyst.Id, previousStatus, status, BioManualValidationAnalystStatusChangeReasons.AnalystAction, now);
		try {
			await dbContext.SaveChangesAsync();
		} catch (DbUpdateConcurrencyException) {
			// a concurrent request moved the analyst first — read the winner's state back
			await dbContext.Entry(analyst).ReloadAsync();
			// Only a move to Online is written again after a lost race. Any other target accepts
			// the winner's state and drops its change row. For example, if the winner set Paused,
			// the row is resaved as Paused→Online. If the winner had already set Online, the row
			// is dropped.
			if (status == BioManualValidationAnalystStatuses.Online) {
				// write the caller's intent once more over the winner's state, unless it's already in effect
				var previousAfterLoss = analyst.Status;
				if (previousAfterLoss==status)
					dbContext.Entry(change).State = EntityState.Detached;
				else {
					analyst.Status = BioManualValidationAnalystStatuses.Online;
					analyst.DateStatusChanged = timeProvider.Now;
					// The audit row's from-status and date are rewritten, so the row describes the
					// state that is actually replaced.
					change.FromStatus = previousAfterLoss;
					change.Date = analyst.DateStatusChanged;
					try {
						await dbContext.SaveChangesAsync();
					} catch (DbUpdateConcurrencyException) {
						await dbContext.Entry(analyst).ReloadAsync();
						dbContext.Entry(change).State = EntityState.Detached;
					}
				}
			} else dbContext.Entry(change).State = EntityState.Detached;
		}
	}


	/// <summary>
	/// Pausing releases the analyst's held item together with the status change. When no held item is
	/// found, the analyst is paused anyway, and an item claimed in the meantime is released afterwards.
	/// </summary>
	private async Task pauseReleasingHeldItemAsync(BioManualValidationAnalyst analyst) {
		// Looks up the analyst's held item with its validation, because releasing it changes the
		// validation's status too.
		var openAnalysis = await dbContext.BioManualValidationAnalyses
			.Include(a => a.Validation!)
			.FirstOrDefaultAsync(a => a.AnalystId == analyst.Id && a.OutcomeCode == null);
		if (openAnalysis != null) {
			// The release sets the analyst to Paused and records the change in the same save. A
			// conflict is thrown as the error mapped from the validation's status.
			await closeAndReleaseHeldItemAsync(openAnalysis, openAnalysis.Validation!, analyst, timeProvider.Now, BioManualValidationAnalysisOutcomes.PausedByAnalyst, BioManualValidationAnalystStatuses.Paused, BioManualValidationAnalystStatusChangeReasons.AnalystAction);
			await saveOrThrowMappedConcurrencyErrorAsync(openAnalysis.Id);
			return;
		}
		var now = timeProvider.Now;
		var previousStatus = analyst.Status;
		analyst.Status = BioManualValidationAnalystStatuses.Paused;
		analyst.DateStatusChanged = now;
		var change = addAnalystStatusChange(analyst.Id, previousStatus, BioManualValidationAnalystStatuses.Paused, BioManualValidationAnalystStatusChangeReasons.AnalystAction, now);
		// If the status write loses a race, the analyst is reloaded and the row dropped. The
		// method returns without the late-claim check below.
		try {
			await dbContext.SaveChangesAsync();
		} catch (DbUpdateConcurrencyException) {
			await dbContext.Entry(analyst).ReloadAsync();
			dbContext.Entry(change).State = EntityState.Detached;
			return;
		}
		// the analyst may have claimed an item between the lookup above and the status write —
		// release it rather than staying Paused with a live claim
		var lateClaim = await dbContext.BioManualValidationAnalyses
			.Include(a => a.Validation!)
			.FirstOrDefaultAsync(a => a.AnalystId == analyst.Id && a.OutcomeCode == null);
		if (lateClaim != null) {
			await closeAndReleaseHeldItemAsync(lateClaim, lateClaim.Validation!, analyst, timeProvider.Now, BioManualValidationAnalysisOutcomes.PausedByAnalyst, BioManualValidationAnalystStatuses.Paused, BioManualValidationAnalystStatusChangeReasons.AnalystAction);
			await saveOrThrowMappedConcurrencyErrorAsync(lateClaim.Id);
		}
	}


	/// <inheritdoc />
	/// <remarks>
	/// only Online takes the window; every other status requires the window to own the presence.
	/// </remarks>
	public async Task SetAnalystStatusAsync(BioManualValidationAnalyst analyst, BioManualValidationAnalystStatuses status, Guid windowId) {
		// Going Online first writes this window as owner, whoever owned the presence before, and
		// only then changes the status.
		if (status == BioManualValidationAnalystStatuses.Online) {
			await claimAnalystWindowAsync(analyst, windowId);
			await SetAnalystStatusAsync(analyst, status);
			return;
		}
		// For any other status the window must own the presence before the change. It is checked
		// again after a failure, so a takeover is reported instead of the original error.
		EnsureAnalystWindow(analyst, windowId);
		try {
			await SetAnalystStatusAsync(analyst, status);
		} catch (ApiException) {
			// the window may have changed meanwhile — re-check against the stored presence
			await dbContext.Entry(analyst).ReloadAsync();
			EnsureAnalystWindow(analyst, windowId);
			throw;
		}
		// A concurrency loss inside the status change reloads the analyst, which can reveal a
		// window that took over meanwhile.
		EnsureAnalystWindow(analyst, windowId);
	}

	private async Task claimAnalystWindowAsync(BioManualValidationAnalyst analyst, Guid windowId) {
		// ExecuteUpdateAsync writes straight to the database and bypasses the change tracker. The
		// reload then brings the new WindowId and current values into the tracked analyst before
		// the status change saves it.
		await dbContext.BioManualValidationAnalysts
			.Where(a => a.Id == analyst.Id)
			.ExecuteUpdateAsync(s => s.SetProperty(a => a.WindowId, windowId));
		await dbContext.Entry(analyst).ReloadAsync();
	}

	/// <summary>
	/// Ownership fence for analyst actions: a mismatch means the presence was taken over by another
	/// window. Presences owned by no window admit no action.
	/// </summary>
	public void EnsureAnalystWindow(BioManualValidationAnalyst analyst, Guid windowId) {
		if (analyst.WindowId != windowId) {
			throw new ApiException(ErrorCodesV2.BioManualValidationPresenceTakenOver, "Another browser window now owns this analyst's presence.");
		}
	}


	/// <inheritdoc />
	public async Task RecordAnalystPollAsync(BioManualValidationAnalyst analyst) {
		// StatusCode is flagged as modified together with DateLastPoll, so the UPDATE includes it
		// even though its value did not change. After a conflict the reload drops this poll time.
		analyst.DateLastPoll = timeProvider.Now;
		dbContext.Entry(analyst).Property(nameof(BioManualValidationAnalyst.StatusCode)).IsModified = true;
		try {
			await dbContext.SaveChangesAsync();
		} catch (DbUpdateConcurrencyException) {
			// a concurrent request updated the analyst first — read its state back
			await dbContext.Entry(analyst).ReloadAsync();
		}
	}


	/// <inheritdoc />
	public async Task<BioManualValidationClosedReasons?> EnforceTimeoutsForHeldItemAsync(BioManualValidationAnalyst analyst) {
		// The public form drops the open analysis, which only the heartbeat uses.
		return (await enforceTimeoutsForHeldItemAsync(analyst)).ClosedReason;
	}

	private async Task<(BioManualValidationClosedReasons? ClosedReason, BioManualValidationAnalysis? OpenAnalysis)> enforceTimeoutsForHeldItemAsync(BioManualValidationAnalyst analyst) {
		// Connections are needed for the abandonment check and sibling analyses for the release
		// status.
		var openAnalysis = await dbContext.BioManualValidationAnalyses
			.Include(a => a.Validation!.Session!.Connections!)
			.Include(a => a.Validation!.Analyses)
			.AsSplitQuery()
			.FirstOrDefaultAsync(a => a.AnalystId == analyst.Id && a.OutcomeCode == null);
		if (openAnalysis == null) {
			return (null, null);
		}

		var validation = openAnalysis.Validation!;
		var settings = bioConfig.Value.ManualValidation;
		var now = timeProvider.Now;

		// The open analyses are captured before anything is closed, so the reload after a conflict
		// covers every analysis this call may have changed.
		var openAnalyses = validation.Analyses!.Where(a => a.IsOpen).ToList();
		try {
			// The checks run in order (expiry, then abandonment, then response timeout), and the
			// first one that matches closes the item. For example, with AnalystResponseTimeout 60
			// s and a 10 s grace, an analysis started at 12:00:00 is released after 12:01:10, and
			// the analyst is set Away.
			if (isValidationExpired(validation, settings, now)) {
				await closeValidationTerminallyAsync(validation, BioManualValidationStatuses.Expired);
				await dbContext.SaveChangesAsync();
				return (BioManualValidationClosedReasons.Expired, null);
			}
			if (isSessionAbandoned(validation, settings, now)) {
				await closeValidationTerminallyAsync(validation, BioManualValidationStatuses.Abandoned);
				await dbContext.SaveChangesAsync();
				return (BioManualValidationClosedReasons.Abandoned, null);
			}
			if (now > openAnalysis.DateStarted + settings.AnalystResponseTimeout + settings.TimeoutGracePeriod) {
				await closeAndReleaseHeldItemAsync(openAnalysis, validation, analyst, now, BioManualValidationAnalysisOutcomes.NoResponse, BioManualValidationAnalystStatuses.Away, BioManualValidationAnalystStatusChangeReasons.ResponseTimeout);
				await dbContext.SaveChangesAsync();
				return (BioManualValidationClosedReasons.NoResponse, null);
			}
		} catch (DbUpdateConcurrencyException) {
			await reloadAfterConcurrencyLossAsync(validation, openAnalyses, analyst);
		}
		// Also reached after a conflict, with reloaded values. GetHeartbeatAsync looks the
		// analysis up again when it is no longer open.
		return (null, openAnalysis);
	}

	/// <inheritdoc />
	public async Task EnforceTimeoutsForSessionAsync(BioAuthenticationSession session) {
		// Works from the session side and checks only the SLA and analyst response timeouts, never
		// abandonment. A missing or terminal validation is a no-op.
		await bioSessionsRepository.LoadManualValidationAsync(session);
		var validation = session.ManualValidation;
		if (validation is null or { IsTerminal: true }) {
			return;
		}
		// The session is attached when the navigation is unset, so that a later reload can reach
		// its row and connections.
		validation.Session ??= session;
		await loadAnalysesAsync(validation);
		await bioSessionsRepository.LoadConnectionsAsync(session);

		var settings = bioConfig.Value.ManualValidation;
		var now = timeProvider.Now;
		var openAnalyses = validation.Analyses!.Where(a => a.IsOpen).ToList();
		try {
			if (isValidationExpired(validation, settings, now)) {
				await closeValidationTerminallyAsync(validation, BioManualValidationStatuses.Expired);
				await dbContext.SaveChangesAsync();
				return;
			}

			// Every overdue open analysis is released in one save, with its analyst loaded and set
			// Away. The validation's status ends up following the last release.
			var overdueOpenAnalyses = openAnalyses.Where(a => now > a.DateStarted + settings.AnalystResponseTimeout + settings.TimeoutGracePeriod).ToList();
			if (overdueOpenAnalyses.Count > 0) {
				foreach (var analysis in overdueOpenAnalyses) {
					await dbContext.Entry(analysis).Reference(a => a.Analyst).LoadAsync();
					await closeAndReleaseHeldItemAsync(analysis, validation, analysis.Analyst!, now, BioManualValidationAnalysisOutcomes.NoResponse, BioManualValidationAnalystStatuses.Away, BioManualValidationAnalystStatusChangeReasons.ResponseTimeout);
				}
				await dbContext.SaveChangesAsync();
			}
		} catch (DbUpdateConcurrencyException) {
			await reloadAfterConcurrencyLossAsync(validation, openAnalyses, null);  // the next sweep re-evaluates
		}
	}

	/// <inheritdoc />
	public async Task AbandonAsync(BioAuthenticationSession session) {
		// Cancels all open analyses and closes the validation as Abandoned, without changing any
		// analyst's status. A missing or terminal validation is a no-op, and a conflict is
		// absorbed after a reload.
		await bioSessionsRepository.LoadManualValidationAsync(session);
		var validation = session.ManualValidation;
		if (validation is null or { IsTerminal: true }) {
			return;
		}
		validation.Session ??= session;
		await loadAnalysesAsync(validation);
		var openAnalyses = validation.Analyses!.Where(a => a.IsOpen).ToList();
		await closeValidationTerminallyAsync(validation, BioManualValidationStatuses.Abandoned);
		try {
			await dbContext.SaveChangesAsync();
		} catch (DbUpdateConcurrencyException) {
			await reloadAfterConcurrencyLossAsync(validation, openAnalyses, null);
		}
	}

	/// <summary>
	/// True when the analyst has any analysis without a stored outcome code.
	/// </summary>
	private async Task<bool> hasOpenAnalysisAsync(Guid analystId) {
		return await dbContext.BioManualValidationAnalyses.AnyAsync(a => a.AnalystId == analystId && a.OutcomeCode == null);
	}

	/// <summary>
	/// A from-status of null is allowed only for the first row of a new analyst. Equal from and to
	/// statuses throw. The row is tracked as Added, so it is written by the next save unless
	/// detachPendingAnalystStatusChanges removes it after a failure.
	/// </summary>
	private BioManualValidationAnalystStatusChange addAnalystStatusChange(Guid analystId, BioManualValidationAnalystStatuses? from, BioManualValidationAnalystStatuses to, BioManualValidationAnalystStatusChangeReasons reason, DateTimeOffset now) {
		if (from == to) {
			throw new InvalidOperationException($"An analyst status change must change the status (analyst {analystId}, status {to}).");
		}
		var change = new BioManualValidationAnalystStatusChange {
			Id = combProvider.Create(),
			AnalystId = analystId,
			FromStatus = from,
			ToStatus = to,
			Reason = reason,
			Date = now,
		};
		dbContext.BioManualValidationAnalystStatusChanges.Add(change);
		return change;
	}

	/// <summary>
	/// Strict comparison: with ValidationTimeout 10 min and a 1 min grace, an item enqueued at
	/// 12:00 expires only after 12:11.
	/// </summary>
	private static bool isValidationExpired(BioManualValidation validation, BioManualValidationSettings settings, DateTimeOffset now)
		=> now > validation.DateEnqueued + settings.ValidationTimeout + settings.TimeoutGracePeriod;

	/// <summary>
	/// Heartbeats and enqueue times before this instant count as inactive.
	/// </summary>
	private static DateTimeOffset getAbandonmentCutoff(BioManualValidationSettings settings, DateTimeOffset now)
		=> now - settings.AbandonmentTimeout - settings.TimeoutGracePeriod;

	/// <summary>
	/// The last activity is the later of the main connection's heartbeat and the enqueue time.
	/// Without a main connection, MinValue leaves the enqueue time to decide. For example, with a
	/// timeout of 2 min, a grace of 30 s, now at 12:00, a heartbeat at 11:57 and enqueueing at
	/// 11:50, the activity is 11:57, which is before 11:57:30, so the session is abandoned.
	/// </summary>
	private static bool isSessionAbandoned(BioManualValidation validation, BioManualValidationSettings settings, DateTimeOffset now) {
		var mainConnection = validation.Session!.Connections!.FirstOrDefault(c => c.Type != BioSessionConnectionTypes.Auxiliary);
		var lastActivity = new[] { mainConnection?.LastHeartbeat ?? DateTimeOffset.MinValue, validation.DateEnqueued }.Max();
		return lastActivity < getAbandonmentCutoff(settings, now);
	}

	/// <summary>
	/// DateStatusChanged and a status-change row are updated only when the status really changes.
	/// An analyst already Away or Paused gets neither, which keeps addAnalystStatusChange from
	/// throwing.
	/// </summary>
	private async Task closeAndReleaseHeldItemAsync(BioManualValidationAnalysis openAnalysis, BioManualValidation validation, BioManualValidationAnalyst analyst, DateTimeOffset now, BioManualValidationAnalysisOutcomes outcome, BioManualValidationAnalystStatuses resultingAnalystStatus, BioManualValidationAnalystStatusChangeReasons reason) {
		await releaseHeldAnalysisAsync(openAnalysis, validation, now, outcome);
		var previousStatus = analyst.Status;
		analyst.Status = resultingAnalystStatus;
		if (previousStatus != resultingAnalystStatus) {
			analyst.DateStatusChanged = now;
			addAnalystStatusChange(analyst.Id, previousStatus, resultingAnalystStatus, reason, now);
		}
	}

	/// <summary>
	/// Freeing the slot lets TakeNextAsync fill it again. A released manager analysis returns the
	/// item to Conflicted for another manager. Otherwise the item stays InAnalysis while any
	/// analysis is still open, and falls back to Pending when none is.
	/// </summary>
	private async Task releaseHeldAnalysisAsync(BioManualValidationAnalysis openAnalysis, BioManualValidation validation, DateTimeOffset now, BioManualValidationAnalysisOutcomes outcome) {
		openAnalysis.Outcome = outcome;
		openAnalysis.DateEnded = now;
		openAnalysis.Slot = null;
		await loadAnalysesAsync(validation);
		validation.Status = openAnalysis.Role == BioManualValidationRoles.Manager
			? BioManualValidationStatuses.Conflicted
			: validation.Analyses!.Any(a => a.IsOpen) ? BioManualValidationStatuses.InAnalysis : BioManualValidationStatuses.Pending;
		markConflicted(validation, now);
	}

	/// <summary>
	/// Keeps the first time the validation became Conflicted, even across repeated releases.
	/// </summary>
	private static void markConflicted(BioManualValidation validation, DateTimeOffset now) {
		if (validation.Status == BioManualValidationStatuses.Conflicted) {
			validation.DateConflicted ??= now;
		}
	}

	/// <summary>
	/// Takes its own timestamp from the time provider for both the resolution time and the
	/// cancelled analyses.
	/// </summary>
	private async Task closeValidationTerminallyAsync(BioManualValidation validation, BioManualValidationStatuses terminalStatus) {
		var now = timeProvider.Now;
		validation.Status = terminalStatus;
		validation.DateResolved = now;
		await loadAnalysesAsync(validation);
		cancelOpenAnalyses(validation, now);
	}

	/// <summary>
	/// When the analyses are not loaded, nothing is cancelled. Otherwise each open analysis becomes
	/// Cancelled and frees its slot.
	/// </summary>
	private static void cancelOpenAnalyses(BioManualValidation validation, DateTimeOffset now) {
		if (validation.Analyses == null) {
			return;
		}
		foreach (var analysis in validation.Analyses.Where(a => a.IsOpen)) {
			analysis.Outcome = BioManualValidationAnalysisOutcomes.Cancelled;
			analysis.DateEnded = now;
			analysis.Slot = null;
		}
	}

	/// <summary>
	/// Loads the collection only once, so tracked analyses already changed in this call are not
	/// fetched again.
	/// </summary>
	private async Task loadAnalysesAsync(BioManualValidation validation) {
		var analysesEntry = dbContext.Entry(validation).Collection(v => v.Analyses!);
		if (!analysesEntry.IsLoaded) {
			await analysesEntry.LoadAsync();
		}
	}

	/// <summary>
	/// A conflict drops the unsaved status-change rows and throws the error mapped from the
	/// winner's validation status.
	/// </summary>
	private async Task saveOrThrowMappedConcurrencyErrorAsync(Guid analysisId) {
		try {
			await dbContext.SaveChangesAsync();
		} catch (DbUpdateConcurrencyException) {
			detachPendingAnalystStatusChanges();
			var error = await resolveVerdictConcurrencyLossAsync(analysisId);
			throw error;
		}
	}

	private void detachPendingAnalystStatusChanges() {
		// the status changes added by a failed save must not be saved by a later one
		foreach (var entry in dbContext.ChangeTracker.Entries<BioManualValidationAnalystStatusChange>().Where(e => e.State == EntityState.Added).ToList()) {
			entry.State = EntityState.Detached;
		}
	}

	/// <summary>
	/// A null status, or any status other than Expired or Abandoned, reads as an analysis that is
	/// not open.
	/// </summary>
	private static ApiException mapValidationStatusToApiException(BioManualValidationStatuses? status) => status switch {
		BioManualValidationStatuses.Expired => new ApiException(ErrorCodesV2.BioManualValidationSlaExpired, "The validation's SLA has expired."),
		BioManualValidationStatuses.Abandoned => new ApiException(ErrorCodesV2.BioWaitingUserNoLongerPresent, "The waiting user is no longer present."),
		_ => new ApiException(ErrorCodesV2.BioManualValidationAnalysisNotFound, "The analysis is not open for this analyst."),
	};

	private async Task<ApiException> resolveVerdictConcurrencyLossAsync(Guid analysisId) {
		// AsNoTracking: the context still holds the pending attempt's tracked graph — the point here is
		// the values of the concurrent transaction that won
		BioManualValidationStatuses? currentStatus = null;
		var currentStatusCode = await dbContext.BioManualValidationAnalyses.AsNoTracking()
			.Where(a => a.Id == analysisId)
			.Select(a => a.Validation!.StatusCode)
			.FirstOrDefaultAsync();
		// A missing analysis or an empty code leaves the status null, which maps to not found.
		if (!string.IsNullOrEmpty(currentStatusCode))
			currentStatus = EnumEncoding.GetValue<BioManualValidationStatuses>(currentStatusCode.Trim());
		return mapValidationStatusToApiException(currentStatus);
	}

	/// <summary>
	/// Reloads the validation and each analysis it already knows, then loads the collection again
	/// to pick up analyses that other writers added.
	/// </summary>
	private async Task reloadValidationGraphAsync(BioManualValidation validation) {
		await dbContext.Entry(validation).ReloadAsync();
		foreach (var analysis in validation.Analyses ?? new List<BioManualValidationAnalysis>()) {
			await dbContext.Entry(analysis).ReloadAsync();
		}
		await dbContext.Entry(validation).Collection(v => v.Analyses!).LoadAsync();
	}

	/// <summary>
	/// Unsaved status-change rows are detached first. Then the validation, the given analyses and
	/// their loaded analysts, the given analyst, and the session with its connections are reloaded.
	/// A later evaluation then sees the winner's state and current heartbeats.
	/// </summary>
	private async Task reloadAfterConcurrencyLossAsync(BioManualValidation validation, IEnumerable<BioManualValidationAnalysis> analyses, BioManualValidationAnalyst? analyst = null) {
		detachPendingAnalystStatusChanges();
		await dbContext.Entry(validation).ReloadAsync();
		foreach (var analysis in analyses ?? Array.Empty<BioManualValidationAnalysis>()) {
			await dbContext.Entry(analysis).ReloadAsync();
			if (analysis.Analyst != null) {
				await dbContext.Entry(analysis.Analyst!).ReloadAsync();
			}
		}
		if (analyst != null) {
			await dbContext.Entry(analyst!).ReloadAsync();
		}
		if (validation.Session != null) {
			await dbContext.Entry(validation.Session!).ReloadAsync();
			if (validation.Session.Connections != null) {
				foreach (var connection in validation.Session.Connections) {
					await dbContext.Entry(connection).ReloadAsync();
				}
			}
		}
	}


	/// <inheritdoc />
	public async Task<BioSessionManualValidationModel?> GetSessionManualValidationAsync(ClaimsPrincipal user, BioSession session, bool includeSensitiveData) {
		// When manual validation is disabled globally, null is returned even if stored validations
		// exist.
		if (!bioConfig.Value.ManualValidation.Enabled) { return null; }

		// Matching on the subscription too keeps another subscription's validation from showing on
		// this session.
		var validation = await dbContext.BioManualValidations.AsNoTracking()
			.Where(v => v.BioSessionId == session.Id && v.SubscriptionId == session.SubscriptionId)
			.FirstOrDefaultAsync();
		if (validation == null) { return null; }

		var analyses = await dbContext.BioManualValidationAnalyses.AsNoTracking()
			.Where(a => a.ValidationId == validation.Id)
			.Include(a => a.Analyst)
			.OrderBy(a => a.DateStartedUtc).ThenBy(a => a.Id)
			.ToListAsync();

		Dictionary<Guid, string>? users = null;
		// Names are read only for users allowed to view users at the root. For anyone else,
		// AnalystName stays null.
		if ((await authorizationService.AuthorizeAsync(user, SubscriptionSpecifier.Root, Policies.FormatPolicyName(Permissions.ViewUsers, true))).Succeeded) {
			var analystUserIds = analyses.Select(a => a.Analyst!.UserId).Distinct().ToList();
			users = await dbContext.Users.AsNoTracking().Where(u => analystUserIds.Contains(u.Id)).ToDictionaryAsync(u => u.Id, u => u.Name);
		}
		string? capturedImageUrl = null;
		// The captured face is looked up only for sensitive views of authentication sessions.
		if (includeSensitiveData && session is BioAuthenticationSession storedSession) {
			capturedImageUrl = await bioLivenessService.GetCapturedFaceImageUrlAsync(storedSession);
		}
		string? referenceImageUrl = null;
		if (includeSensitiveData) {
			// The reference image is the first face id recorded by an analysis, in the order the
			// analyses started.
			var referenceFaceImageId = analyses.Select(a => a.ReferenceFaceImageId).FirstOrDefault(id => id != null);
			if (referenceFaceImageId != null) {
				referenceImageUrl = bioSensitiveDataService.GetUrlFromBioSubjectFaceImageId(referenceFaceImageId.Value);
			}
		}
		return new BioSessionManualValidationModel {
			Id = validation.Id,
			Status = validation.Status,
			DateEnqueued = validation.DateEnqueued,
			DateResolved = validation.DateResolved,
			TimeInQueue = validation.DateResolved is { } dateResolved ? dateResolved - validation.DateEnqueued : null,
			ReferenceImageUrl = referenceImageUrl,
			CapturedImageUrl = capturedImageUrl,
			Analyses = [.. analyses.Select(a => new BioSessionManualValidationAnalysisModel {
				Id = a.Id,
				AnalystUserId = a.Analyst!.UserId,
				AnalystName = users is not null && users!.TryGetValue(a.Analyst.UserId, out var name) ? name : null,
				Role = a.Role,
				Slot = a.Slot,
				DateStarted = a.DateStarted,
				DateEnded = a.DateEnded,
				Duration = a.DateEnded is { } dateEnded ? dateEnded - a.DateStarted : null,
				Outcome = a.Outcome,
			})],
		};
	}


	/// <summary>
	/// The reference face is the one pinned on the analysis when it was taken. Otherwise it is the
	/// subject's current face, shown only when the subject belongs to the validation's
	/// subscription. Missing photos are logged only when TakeNextAsync has just handed the item
	/// out.
	/// </summary>
	private async Task<BioManualValidationItemModel?> buildItemModelAsync(BioManualValidation validation, BioManualValidationAnalysis analysis, BioManualValidationAnalyst analyst, bool logMissingPhotos) {
		var settings = bioConfig.Value.ManualValidation;
		var now = timeProvider.Now;
		var isManager = analysis.Role == BioManualValidationRoles.Manager;
		if (validation.Session == null) {
			await dbContext.Entry(validation).Reference(v => v.Session).LoadAsync();
		}
		var session = validation.Session!;
		await bioSessionsRepository.LoadAuthenticationSubjectAsync(session);
		string? referenceImageUrl;
		if (analysis.ReferenceFaceImageId != null) {
			referenceImageUrl = bioSensitiveDataService.GetUrlFromBioSubjectFaceImageId(analysis.ReferenceFaceImageId.Value);
		} else if (session.Subject!.SubscriptionId == validation.SubscriptionId) {
			await bioSubjectsRepository.LoadCurrentFaceAsync(session.Subject);
			referenceImageUrl = (session.Subject.CurrentFace is not null) ? bioSensitiveDataService.GetUrlFromBioSubjectFaceImage(session.Subject.CurrentFace) : null;
		} else {
			// another subscription's face must not be displayed here
			referenceImageUrl = null;
			logger.LogWarning("Manual validation {ValidationId} of session {SessionId} (subscription {ValidationSubscriptionId}) has a subject of subscription {SubjectSubscriptionId}; no reference face is shown.", validation.Id, session.Id, validation.SubscriptionId, session.Subject.SubscriptionId);
		}
		var probe = await bioLivenessService.GetLastCapturedFaceSensitiveDataFromLivenessSessionAsync(session);
		var probeImageUrl = probe?.ImageUrl;
		if (logMissingPhotos && (referenceImageUrl == null || probeImageUrl == null)) {
			logger.LogError("Manual validation {ValidationId}, analysis {AnalysisId}, session {SessionId}: item handed out without a photo (reference available: {HasReference}, probe available: {HasProbe}).", validation.Id, analysis.Id, session.Id, referenceImageUrl != null, probeImageUrl != null);
		}
		// Whether the match level is shown depends on the reviewer's role: managers follow the
		// conflict-resolution settings, and analysts follow the analyst setting.
		var showMatchLevel = isManager
			? settings.ManagerConflictResolution.ShowMatchLevelToManagers
			: settings.ShowMatchLevelToAnalysts;
		return new BioManualValidationItemModel {
			AnalysisId = analysis.Id,
			ValidationId = validation.Id,
			SubscriptionId = validation.SubscriptionId,
			Role = analysis.Role,
			DateEnqueued = validation.DateEnqueued,
			RemainingTime = getRemainingTime(validation, analysis, settings, now),
			ReferenceImageUrl = referenceImageUrl,
			ProbeImageUrl = probeImageUrl,
			SimilarityLevel = showMatchLevel ? toSimilarityLevel(session) : null,
			// previous analyses are shown to managers only
			PreviousAnalyses = isManager ? await buildPreviousAnalysesAsync(validation, analyst, settings.ManagerConflictResolution) : null,
		};
	}

	/// <summary>
	/// A similarity level needs both the match level and the provider, because the conversion
	/// depends on the provider.
	/// </summary>
	private static SimilarityLevels? toSimilarityLevel(BioAuthenticationSession session) {
		if (session.MatchLevel == null || session.FaceAuthenticationProvider == null) {
			return null;
		}
		var similarity = BioFaceMatchingService.ToSimilarity(session.FaceAuthenticationProvider.Value, session.MatchLevel.Value);
		return BioFaceMatchingService.ToSimilarityLevel(similarity);
	}

	/// <summary>
	/// Remaining time for the reviewer: the sooner of the analysis's response deadline and the
	/// validation's SLA, never negative.
	/// </summary>
	private static TimeSpan getRemainingTime(BioManualValidation validation, BioManualValidationAnalysis analysis, BioManualValidationSettings settings, DateTimeOffset now)
		=> clampToZero(minTimeSpan(analysis.DateStarted + settings.AnalystResponseTimeout - now, validation.DateEnqueued + settings.ValidationTimeout - now));

	/// <summary>
	/// The grace period is not included in this figure. For example, a 60 s response window started
	/// at 12:00:00, an SLA ending at 12:00:30 and now at 12:00:20 give 10 s. At 12:00:45 both are
	/// negative, so the result is zero.
	/// </summary>
	private static TimeSpan clampToZero(TimeSpan value) => (value < TimeSpan.Zero) ? TimeSpan.Zero : value;

	private static TimeSpan minTimeSpan(TimeSpan a, TimeSpan b) => (a < b) ? a : b;


	/// <summary>
	/// Stored codes of the statuses of a validation still waiting for a verdict.
	/// </summary>
	private static readonly string[] openStatusCodes = new[] {
		EnumEncoding.GetCode(BioManualValidationStatuses.Pending),
		EnumEncoding.GetCode(BioManualValidationStatuses.InAnalysis),
		EnumEncoding.GetCode(BioManualValidationStatuses.Conflicted),
	};

	/// <inheritdoc />
	public async Task<BioManualValidationItemModel?> TakeNextAsync(ClaimsPrincipal user, BioManualValidationAnalyst analyst, bool canResolveConflicts) {
		// The caller's permission is checked before any held item is returned or any new one is
		// taken.
		await requireCallerPermissionAsync(user, analyst);
		// one item at a time: an analyst still holding one gets it back
		var held = await findOpenAnalysisWithValidationAsync(analyst);
		// An analyst holds one item at a time, so a held item is returned instead of taking a new
		// one.
		if (held != null) {
			return await getHeldItemModelAsync(user, held, analyst, false);
		}
		// only an Online analyst is handed items (Away after a response timeout, Paused by choice)
		if (analyst.Status != BioManualValidationAnalystStatuses.Online) {
			return null;
		}

		var settings = bioConfig.Value.ManualValidation;
		var now = timeProvider.Now;
		var pendingCode = EnumEncoding.GetCode(BioManualValidationStatuses.Pending);
		var inAnalysisCode = EnumEncoding.GetCode(BioManualValidationStatuses.InAnalysis);
		var conflictedCode = EnumEncoding.GetCode(BioManualValidationStatuses.Conflicted);
		// Conflicted items are offered only when the caller may resolve conflicts and manager
		// resolution is enabled in the settings.
		var managerTakesConflicts = canResolveConflicts && settings.ManagerConflictResolution.Enabled;

		// Items the analyst already judged with a real verdict are excluded. Pending or InAnalysis
		// items need a free analyst slot. Released analyses hold no slot, so they leave room for a
		// new analyst. For managers, conflicted items sort first, then all items by age, and at
		// most five are loaded.
		var candidates = await whereServableInQueue(dbContext.BioManualValidations, settings, now)
			// an item the analyst has already judged is not handed to them again
			.Where(v => !v.Analyses!.Any(a => a.AnalystId == analyst.Id && RealVerdictOutcomeCodes.Contains(a.OutcomeCode)))
			.Where(v => ((v.StatusCode == pendingCode || v.StatusCode == inAnalysisCode) && v.Analyses!.Count(a => a.Slot != null) < AnalystSlots)
				|| (managerTakesConflicts && v.StatusCode == conflictedCode))
			// conflicts first for the managers, then the oldest
			.OrderBy(v => managerTakesConflicts && v.StatusCode == conflictedCode ? 0 : 1)
			.ThenBy(v => v.DateEnqueuedUtc)
			.Take(MaxCandidates)
			.Include(v => v.Analyses)
			.Include(v => v.Session!.Subject)
			.AsSplitQuery()
			.ToListAsync();

		// Items of subscriptions the user may not work are skipped, not released.
		foreach (var validation in candidates) {
			if (!await mayWorkItemAsync(user, validation)) {
				continue;
			}
			// A Conflicted item gets the manager role and slot 3. Otherwise the lowest free
			// analyst slot is chosen: with slot 1 taken, the new analysis gets slot 2.
			var isManagerItem = validation.Status == BioManualValidationStatuses.Conflicted;
			var takenSlots = validation.Analyses!.Where(a => a.Slot != null).Select(a => a.Slot!.Value).ToList();
			var slot = isManagerItem ? ManagerSlot : Enumerable.Range(1, AnalystSlots).First(s => !takenSlots.Contains(s));
			// the reviewer judges against the subject's face as it is when the item is taken
			Guid? referenceFaceImageId = null;
			// A face is pinned only when the subject belongs to the validation's subscription.
			// Otherwise the analysis has no reference face.
			if (validation.Session!.Subject!.SubscriptionId == validation.SubscriptionId) {
				await bioSubjectsRepository.LoadCurrentFaceAsync(validation.Session.Subject);
				referenceFaceImageId = validation.Session.Subject.CurrentFace?.Id;
			}
			var analysis = new BioManualValidationAnalysis {
				Id = combProvider.Create(),
				ValidationId = validation.Id,
				Validation = validation,
				AnalystId = analyst.Id,
				Role = isManagerItem ? BioManualValidationRoles.Manager : BioManualValidationRoles.Analyst,
				Slot = slot,
				DateStarted = now,
				ReferenceFaceImageId = referenceFaceImageId,
			};
			validation.Analyses!.Add(analysis);
			// The item is set InAnalysis whether it was Pending, InAnalysis or Conflicted.
			validation.Status = BioManualValidationStatuses.InAnalysis;
			dbContext.BioManualValidationAnalyses.Add(analysis);
			try {
				await dbContext.SaveChangesAsync();
			} catch (DbUpdateException) {
				// another analyst took the slot or moved the item first: the next candidate is tried
				dbContext.Entry(analysis).State = EntityState.Detached;
				validation.Analyses!.Remove(analysis);
				await reloadValidationGraphAsync(validation);
				continue;
			}
			// Missing photos are logged here, when the item is first handed out.
			return await buildItemModelAsync(validation, analysis, analyst, logMissingPhotos: true);
		}
		return null;
	}

	/// <inheritdoc />
	public async Task ExpireOverdueAsync() {
		// Runs two passes: first validations past their SLA are expired, then analyses past the
		// response timeout are released.
		var settings = bioConfig.Value.ManualValidation;
		var now = timeProvider.Now;

		// validations past their SLA (grace included) are closed as Expired
		var validationCutoffUtc = (now - settings.ValidationTimeout - settings.TimeoutGracePeriod).UtcDateTime;
		// The test `DateEnqueuedUtc < now − timeout − grace` is the same as `now > enqueued +
		// timeout + grace` in isValidationExpired. The oldest overdue items come first.
		var overdueValidations = await dbContext.BioManualValidations
			.Where(v => openStatusCodes.Contains(v.StatusCode) && v.DateEnqueuedUtc < validationCutoffUtc)
			.OrderBy(v => v.DateEnqueuedUtc)
			.Take(MaxSweepItems)
			.Include(v => v.Analyses)
			.ToListAsync();
		// Each validation is saved on its own, so a conflict affects only that item and the sweep
		// goes on.
		foreach (var validation in overdueValidations) {
			var openAnalyses = validation.Analyses!.Where(a => a.IsOpen).ToList();
			await closeValidationTerminallyAsync(validation, BioManualValidationStatuses.Expired);
			try {
				await dbContext.SaveChangesAsync();
			} catch (DbUpdateConcurrencyException) {
				await reloadAfterConcurrencyLossAsync(validation, openAnalyses);
			}
		}

		// analyses past the response timeout (grace included) are released, their analysts set Away
		var responseCutoffUtc = (now - settings.AnalystResponseTimeout - settings.TimeoutGracePeriod).UtcDateTime;
		// This runs after the first pass has saved, so analyses cancelled by expiry no longer have
		// a null outcome code and are not picked up.
		var overdueAnalyses = await dbContext.BioManualValidationAnalyses
			.Where(a => a.OutcomeCode == null && a.DateStartedUtc < responseCutoffUtc)
			.OrderBy(a => a.DateStartedUtc)
			.Take(MaxSweepItems)
			.Include(a => a.Analyst)
			.Include(a => a.Validation!.Analyses)
			.AsSplitQuery()
			.ToListAsync();
		// Openness is checked again in memory, because analyses already tracked by this context
		// keep their tracked values rather than the queried ones.
		foreach (var analysis in overdueAnalyses.Where(a => a.IsOpen)) {
			await closeAndReleaseHeldItemAsync(analysis, analysis.Validation!, analysis.Analyst!, now, BioManualValidationAnalysisOutcomes.NoResponse, BioManualValidationAnalystStatuses.Away, BioManualValidationAnalystStatusChangeReasons.ResponseTimeout);
			try {
				await dbContext.SaveChangesAsync();
			} catch (DbUpdateConcurrencyException) {
				// A conflict reloads that analysis, its validation and its analyst, and the sweep
				// moves on to the next one.
				await reloadAfterConcurrencyLossAsync(analysis.Validation!, [analysis], analysis.Analyst);
			}
		}
	}

	/// <summary>
	/// The verdicts already given on the item, shown to the manager who resolves its conflict; their
	/// authors only when the settings show them.
	/// </summary>
	private async Task<List<BioManualValidationPreviousAnalysisModel>> buildPreviousAnalysesAsync(BioManualValidation validation, BioManualValidationAnalyst analyst, BioManualValidationManagerConflictResolutionSettings settings) {
		// Only other analysts' real verdicts are shown, ordered by when they ended. Their authors'
		// ids and names are left null unless the settings show verdict authors to managers.
		var previous = await dbContext.BioManualValidationAnalyses.AsNoTracking()
			.Where(a => a.ValidationId == validation.Id && a.AnalystId != analyst.Id && RealVerdictOutcomeCodes.Contains(a.OutcomeCode))
			.Include(a => a.Analyst!.User)
			.OrderBy(a => a.DateEndedUtc)
			.ToListAsync();
		return previous.Select(a => new BioManualValidationPreviousAnalysisModel {
			Role = a.Role,
			Slot = a.Slot,
			Outcome = a.Outcome,
			DateEnded = a.DateEnded,
			AnalystUserId = settings.ShowVerdictAuthorsToManagers ? a.Analyst!.UserId : null,
			AnalystName = settings.ShowVerdictAuthorsToManagers ? a.Analyst!.User?.Name : null,
		}).ToList();
	}
}
