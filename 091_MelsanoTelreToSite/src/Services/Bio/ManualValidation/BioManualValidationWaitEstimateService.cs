using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Abstractions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio.Settings;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine;

// ReSharper disable ArrangeThisQualifier
namespace Melsano.TelreTo.Site.Services.Bio.ManualValidation;

/// <summary>
/// Estimates how long a validation waiting in the manual-validation queue has left.
/// </summary>
public partial class BioManualValidationWaitEstimateService {
	private readonly ILogger<BioManualValidationWaitEstimateService> logger;
	private readonly IOptions<BioConfig> bioConfig;
	private readonly ITimeProvider timeProvider;
	private readonly AppDbContext dbContext;
	private readonly IMemoryCache memoryCache;

	/// <summary>
	/// The number of viewable steps a validation's own analysis counts for.
	/// </summary>
	public const int OwnSteps = 3;

	/// <summary>
	/// Creates a new instance of the <see cref="BioManualValidationWaitEstimateService"/> class.
	/// </summary>
	public BioManualValidationWaitEstimateService(
		ILogger<BioManualValidationWaitEstimateService> logger,
		IOptions<BioConfig> bioConfig,
		ITimeProvider timeProvider,
		AppDbContext dbContext,
		IMemoryCache memoryCache
	) {
		this.logger = logger;
		this.bioConfig = bioConfig;
		this.timeProvider = timeProvider;
		this.dbContext = dbContext;
		this.memoryCache = memoryCache;
	}

	/// <summary>
	/// Gets an estimate of how long the validation has left, or null when a
	/// reliable estimate cannot be made.
	/// </summary>
	/// <param name="validation">The validation whose remaining time is sought.</param>
	public async Task<TimeSpan?> GetEstimatedRemainingTimeAsync(BioManualValidation validation) {
		// A null or terminal validation has nothing left to wait for, so no estimate is given
		// rather than zero.
		if (validation == null || validation.IsTerminal) {
			return null;
		}
		try {
			return await computeEstimatedRemainingTimeAsync(validation);
		} catch (Exception ex) when (ex is not OperationCanceledException) {
			logger.LogWarning(ex, "Could not compute the manual-validation wait estimate for BioSession {SessionId}", validation.BioSessionId);
			return null;
		}
	}

	/// <summary>
	/// Computes the estimate: the remaining work is this validation plus the
	/// validations queued ahead, at two viewable steps each and three for this
	/// validation, spread over the analysts online.
	/// </summary>
	/// <param name="validation">The non-terminal validation.</param>
	private async Task<TimeSpan?> computeEstimatedRemainingTimeAsync(BioManualValidation validation) {
		int onlineAnalysts = await CountOnlineAnalystsAsync();
		// With no analyst online the division below has no meaningful divisor, so no estimate is
		// returned.
		if (onlineAnalysts == 0) {
			return null;
		}

		// A conflicted validation is not counted behind the queue; only its own remaining steps
		// are estimated.
		int peopleAhead =
			validation.Status == BioManualValidationStatuses.Conflicted
			? 0
			: await CountPeopleAheadAsync(validation);
		int ownCompletedSteps = await CountOwnCompletedStepsAsync(validation);

		TimeSpan averageAnalysisTime = await GetAverageAnalysisTimeAsync();

		//--- how much work is left - this validation's steps not yet done, and two per validation ahead

		int remainingSteps = ComputeRemainingSteps(peopleAhead, ownCompletedSteps);

		//--- the remaining time is the remaining steps at the average analysis time divided by the analysts online

		var elapsedPerStep = averageAnalysisTime / onlineAnalysts;
		// Example: 4 people ahead and 1 own step done gives 2*4+3-1 = 10 steps; with a 6 minute
		// average and 3 analysts that is 10 * 2 min = 20 minutes.
		return remainingSteps * elapsedPerStep;
	}

	/// <summary>
	/// The remaining viewable steps: two steps per validation ahead plus the three
	/// of the validation's own, less the steps the validation has already completed.
	/// </summary>
	public static int ComputeRemainingSteps(int peopleAhead, int ownCompletedSteps) {
		// Clamped at zero so a validation reporting more completed steps than OwnSteps never
		// yields a negative estimate.
		return Math.Max(0, (2 * peopleAhead) + OwnSteps - ownCompletedSteps);
	}

	/// <summary>
	/// Counts the analysts online whose last poll is within the presence timeout.
	/// </summary>
	public async Task<int> CountOnlineAnalystsAsync() {
		string onlineCode = EnumEncoding.GetCode(BioManualValidationAnalystStatuses.Online);
		// Analysts whose last poll is older than the presence timeout are treated as gone even if
		// their status is still Online.
		DateTime presenceCutoffUtc = (timeProvider.Now - bioConfig.Value.ManualValidation.AnalystPresenceTimeout).UtcDateTime;
		return await dbContext.BioManualValidationAnalysts.Where(a => a.StatusCode == onlineCode && a.DateLastPollUtc >= presenceCutoffUtc).CountAsync();
	}

	/// <summary>
	/// Counts the pending or in-analysis validations enqueued ahead of the given
	/// one, within the timeout window.
	/// </summary>
	/// <param name="validation">The non-terminal validation.</param>
	public async Task<int> CountPeopleAheadAsync(BioManualValidation validation) {

		BioManualValidationSettings settings = bioConfig.Value.ManualValidation;
		string pendingCode = EnumEncoding.GetCode(BioManualValidationStatuses.Pending);
		string inAnalysisCode = EnumEncoding.GetCode(BioManualValidationStatuses.InAnalysis);
		// Validations enqueued before the timeout plus grace period are excluded, since they are
		// expected to have timed out and no longer hold up the queue.
		DateTime validationTimeoutCutoffUtc = (timeProvider.Now - settings.ValidationTimeout - settings.TimeoutGracePeriod).UtcDateTime;
		Guid validationId = validation.Id;
		DateTime dateEnqueuedUtc = validation.DateEnqueuedUtc;
		return await dbContext
			.BioManualValidations
			.Where(v => v.StatusCode == pendingCode || v.StatusCode == inAnalysisCode)
			.Where(v => v.DateEnqueuedUtc >= validationTimeoutCutoffUtc && v.DateEnqueuedUtc < dateEnqueuedUtc)
			.Where(v => v.Id != validationId)
			.CountAsync();
	}

	/// <summary>
	/// Counts the validation's own steps already done: the verdicts given on it, at most
	/// <see cref="OwnSteps"/>.
	/// </summary>
	/// <param name="validation">The non-terminal validation.</param>
	public async Task<int> CountOwnCompletedStepsAsync(BioManualValidation validation) {
		Guid validationId = validation.Id;
		int count = await dbContext.BioManualValidationAnalyses
			.Where(a => a.ValidationId == validationId && BioManualValidationService.RealVerdictOutcomeCodes.Contains(a.OutcomeCode))
			.CountAsync();
		return Math.Min(count, OwnSteps);
	}

	/// <summary>
	/// The average time of the verdicts given in the estimate window (see <see cref="GetAverageWindow"/>),
	/// kept for the window's minute; the analyst response timeout when none was given.
	/// </summary>
	public async Task<TimeSpan> GetAverageAnalysisTimeAsync() {
		BioManualValidationSettings settings = bioConfig.Value.ManualValidation;
		var (startUtc, endUtc) = GetAverageWindow(timeProvider.Now, settings.WaitScreenEstimateWindow);
		return await memoryCache.GetOrCreateAsync((nameof(BioManualValidationWaitEstimateService), endUtc, settings.WaitScreenEstimateWindow), async entry => {
			entry.AbsoluteExpiration = endUtc.AddMinutes(1);
			DateTime start = startUtc.UtcDateTime, end = endUtc.UtcDateTime;
			var durations = await dbContext.BioManualValidationAnalyses
				.Where(a => BioManualValidationService.RealVerdictOutcomeCodes.Contains(a.OutcomeCode))
				.Where(a => a.DateEndedUtc >= start && a.DateEndedUtc < end)
				.Select(a => new { a.DateStartedUtc, a.DateEndedUtc })
				.ToListAsync();
			return durations.Count == 0
				? settings.AnalystResponseTimeout
				: TimeSpan.FromMilliseconds(durations.Average(d => (d.DateEndedUtc - d.DateStartedUtc).TotalMilliseconds));
		});
	}

	/// <summary>
	/// Returns the maximal time window, ending at the start of `now`'s minute,
	/// whose length does not exceed the given one.
	/// </summary>
	/// <param name="now">The instant the window is computed at.</param>
	/// <param name="windowLength">The maximum length of the window.</param>
	/// <returns>The start and end instants (end exclusive, UTC).</returns>
	public static (DateTimeOffset startUtc, DateTimeOffset endUtc) GetAverageWindow(DateTimeOffset now, TimeSpan windowLength) {
		DateTimeOffset nowUtc = now.ToUniversalTime();
		// Truncating to the minute keeps the window identical for every call within that minute.
		// Example: 10:42:37 with a 60 minute window gives 09:42:00 to 10:42:00.
		var windowEndUtc = new DateTimeOffset(nowUtc.Year, nowUtc.Month, nowUtc.Day, nowUtc.Hour, nowUtc.Minute, 0, TimeSpan.Zero);
		return (windowEndUtc - windowLength, windowEndUtc);
	}
}
