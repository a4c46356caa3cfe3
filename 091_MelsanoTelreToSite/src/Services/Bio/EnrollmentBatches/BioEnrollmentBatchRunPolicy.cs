using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

/// <summary>
///     When a batch run stops before it is complete, and how the next run is delayed.
/// </summary>
public static class BioEnrollmentBatchRunPolicy
{
    public const int DefaultPauseThresholdPerConcurrentEntry = 3;

    // How long a run may hold the batch's lock. A run's budget, one entry's deadline and the save of
    // that entry must all fit within it.
    public static readonly TimeSpan LockTimeout = TimeSpan.FromMinutes(10);

    // Time reserved, within the lock, to save an entry after its processing reaches its deadline.
    public static readonly TimeSpan EntrySaveMargin = TimeSpan.FromSeconds(90);

    public static readonly TimeSpan MinRunDuration = TimeSpan.FromSeconds(1);
    public static readonly TimeSpan MinEntryTimeout = TimeSpan.FromSeconds(1);
    public static readonly TimeSpan MaxEntryTimeout = TimeSpan.FromMinutes(5);

    /// <summary>
    /// A configured timeout outside 1 s to 5 min is clamped into that range.
    /// </summary>
    public static TimeSpan GetEntryTimeout(BioEnrollmentBatchConfig config)
    {
        return clamp(config.EntryTimeout, MinEntryTimeout, MaxEntryTimeout);
    }

    public static TimeSpan GetMaxRunDuration(BioEnrollmentBatchConfig config)
    {
        // With the largest entry timeout: 10 min − 5 min − 90 s = 3 min 30 s for the run itself,
        // so a run plus one overrunning entry and its save still fit within the lock.
        return LockTimeout - GetEntryTimeout(config) - EntrySaveMargin;
    }

    public static TimeSpan GetRunBudget(BioEnrollmentBatchConfig config)
    {
        // The minimum wins nothing here: GetMaxRunDuration is at least 10 min − 5 min − 90 s,
        // which is above MinRunDuration, so the clamp range is never inverted.
        return clamp(config.MaxRunDuration, MinRunDuration, GetMaxRunDuration(config));
    }

    private static TimeSpan clamp(TimeSpan value, TimeSpan min, TimeSpan max)
    {
        return value < min ? min : value > max ? max : value;
    }

    public static int GetPauseThreshold(BioEnrollmentBatchConfig config)
    {
        // Without an explicit setting, 4 concurrent entries give 4 × 3 = 12 consecutive transient
        // failures before a pause; zero or negative values are raised to 1.
        return Math.Max(1,
            config.PauseAfterConsecutiveTransientFailures ??
            Math.Max(1, config.ConcurrentEntriesPerBatch) * DefaultPauseThresholdPerConcurrentEntry);
    }

    /// <summary>
    ///     The base pause multiplied by the number of failed runs in a row, capped at the configured
    ///     multiplier - backing off further each time instead of retrying on one fixed delay.
    /// </summary>
    public static TimeSpan GetPauseDelay(BioEnrollmentBatchConfig config, int consecutiveRunFailures)
    {
        // With a 30 s pause and a multiplier cap of 4, failures 1, 2, 3, 5 give 30, 60, 90 and 120
        // s; a count of 0 still yields one base pause.
        return config.PauseDuration *
               Math.Clamp(consecutiveRunFailures, 1, Math.Max(1, config.MaxPauseDurationMultiplier));
    }

    /// <summary>
    ///     The failed-run count after a run that ended with transient failures: a run that made progress
    ///     starts a new count instead of adding to the previous one.
    /// </summary>
    public static int GetNextRunFailureCount(int consecutiveRunFailures, bool madeProgress)
    {
        // A run that made progress restarts the count at 1, not 0, because the run itself still
        // ended with failures.
        return (madeProgress ? 0 : consecutiveRunFailures) + 1;
    }

    public static bool ShouldSuspend(BioEnrollmentBatchConfig config, int consecutiveRunFailures)
    {
        // A configured limit of zero or less behaves as 1, so the first failed run suspends the
        // batch.
        return consecutiveRunFailures >= Math.Max(1, config.MaxConsecutiveRunFailures);
    }

    /// <returns>
    ///     <c>LastPaused + </c>back-off when a run which failed transiently is still owed;
    ///     null once the delay has elapsed - the batch has nothing to wait for.
    /// </returns>
    public static DateTimeOffset? GetPausedUntil(BioEnrollmentBatchConfig config, BioEnrollmentBatch batch,
        DateTimeOffset now)
    {
        // Final and suspended batches, or ones never paused or without failures, owe no delay.
        if (batch.State.IsFinal() || batch.State == BioEnrollmentBatchStates.Suspended ||
            batch.LastPaused == null || batch.ConsecutiveRunFailures <= 0)
            return null;

        var pausedUntil = batch.LastPaused!.Value + GetPauseDelay(config, batch.ConsecutiveRunFailures);

        return pausedUntil <= now ? null : pausedUntil;
    }
}
