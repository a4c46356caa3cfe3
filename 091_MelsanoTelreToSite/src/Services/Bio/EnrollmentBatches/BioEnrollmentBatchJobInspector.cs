using Hangfire;
using Hangfire.Common;
using Hangfire.States;
using Hangfire.Storage;
using Hangfire.Storage.Monitoring;
using Microsoft.Extensions.Logging.Abstractions;

namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

/// <summary>
///     The application's own Hangfire jobs. Every monitoring endpoint is paginated and bounded by
///     <c>pageSize * maxPages</c> jobs: on a full page, the next one is read to tell an exactly
///     sized list from one that grew further. The batches sweep needs the live jobs to tell a
///     batch that has one from one that has lost it; if the bound is hit, it must not draw any.
/// </summary>
public class BioEnrollmentBatchJobInspector : IBioEnrollmentBatchJobInspector
{
    private readonly Func<IMonitoringApi> monitoringApi;
    private readonly int pageSize;
    private readonly int maxPages;
    private readonly ILogger logger;

    /// <summary>
    /// Reads at most 500 × 40 = 20,000 jobs per monitored list before the snapshot is declared
    /// incomplete.
    /// </summary>
    public BioEnrollmentBatchJobInspector(ILogger<BioEnrollmentBatchJobInspector> logger) : this(
        () => JobStorage.Current.GetMonitoringApi(), 500, 40, logger)
    {
    }

    /// <summary>
    ///     For testing: <paramref name="monitoringApi" /> replaces the monitoring API of
    ///     <see cref="JobStorage.Current" />.
    /// </summary>
    public BioEnrollmentBatchJobInspector(Func<IMonitoringApi> monitoringApi, int pageSize, int maxPages,
        ILogger? logger = null)
    {
        this.monitoringApi = monitoringApi;
        this.pageSize = pageSize;
        this.maxPages = maxPages;
        this.logger = logger ?? NullLogger.Instance;
    }

    public BioEnrollmentBatchLiveJobs GetLiveJobs()
    {
        var monitoring = monitoringApi();

        var generations = new Dictionary<Guid, HashSet<int>>();

        var complete = true;
        // Each list is read in full even after an earlier one proved incomplete, so every
        // overflowing list is logged; the flag is the AND of all four.
        complete &= collect("scheduled", from => monitoring.ScheduledJobs(from, pageSize),
            j => j.Value?.Job, generations);
        // Only the default queue is inspected; jobs in other queues would not be seen as live.
        complete &= collect("enqueued", from => monitoring.EnqueuedJobs(EnqueuedState.DefaultQueue, from, pageSize),
            j => j.Value?.Job, generations);
        complete &= collect("fetched", from => monitoring.FetchedJobs(EnqueuedState.DefaultQueue, from, pageSize),
            j => j.Value?.Job, generations);
        complete &= collect("processing", from => monitoring.ProcessingJobs(from, pageSize),
            j => j.Value?.Job, generations);

        return new BioEnrollmentBatchLiveJobs { Generations = generations, Complete = complete };
    }

    /// <returns>
    ///     Returns false if some of the lists had more jobs than <c>pageSize * maxPages</c>,
    ///     so that the snapshot is definitely incomplete.
    /// </returns>
    private bool collect<T>(string list, Func<int, JobList<T>> page, Func<KeyValuePair<string, T>, Job?> jobOf,
        Dictionary<Guid, HashSet<int>> generations)
    {
        // Pages are read at offsets 0, pageSize, 2 × pageSize and so on; jobs moving between lists
        // while paging can be missed or read twice.
        for (var i = 0; i < maxPages; i++)
        {
            var pageOfJobs = page(i * pageSize);
            foreach (var entry in pageOfJobs)
            {
                var job = jobOf(entry);
                if (BioEnrollmentBatchFailureStateFilter.TryGetRun(job, out var run))
                {
                    if (!generations.TryGetValue(run!.BatchId, out var set))
                        generations[run.BatchId] = set = [];

                    set.Add(run.RunGeneration);
                }
            }

            // A short page ends the list, so most calls stop well before maxPages.
            if (pageOfJobs.Count < pageSize)
                return true;
        }

        // Read one job past the bound to be able to tell an exactly sized list from one that grew
        // beyond it.
        if (page(maxPages * pageSize).Count == 0)
            return true;

        // An incomplete result means missing jobs cannot be trusted; the sweep must not suspend
        // batches on it.
        logger.LogError(
            "The {List} Hangfire jobs exceed {Count}: the enrollment batch sweep cannot tell which batches have no job",
            list, pageSize * maxPages);
        return false;
    }
}
