using Hangfire;
using Hangfire.Common;
using Hangfire.States;
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Jobs;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

/// <summary>
///     A job can still fail - an exception escaping the runner, or Hangfire interrupting its execution - and
///     the batch must never stay <c>Running</c> forever without one. This filter intercepts the transition to
///     the <c>Failed</c> state and suspends the batch.
///     It must be registered as a global job filter, with <see cref="Order" />, before any Hangfire server
///     starts. The full exception is logged below.
/// </summary>
public class BioEnrollmentBatchFailureStateFilter : IElectStateFilter
{
    /// <summary>
    ///     The filter's order among Hangfire's global job filters.
    /// </summary>
    public const int Order = 30;

    /// <summary>
    /// Each suspension opens its own scope, because the filter is a process-wide singleton while
    /// the repositories and DbContext are scoped.
    /// </summary>
    private IServiceScopeFactory serviceScopeFactory;

    // A db error in the middle of the transition would roll back the whole attempt and leave the batch
    // Running without a job. A bounded retry closes that gap; this filter is synchronous (state election)
    // and must not be starved for long.
    private const int MaxAttempts = 3;

    private readonly ILogger<BioEnrollmentBatchFailureStateFilter> logger;

    public BioEnrollmentBatchFailureStateFilter(IServiceScopeFactory serviceScopeFactory, ILoggerFactory loggerFactory)
    {
        this.serviceScopeFactory = serviceScopeFactory;
        logger = loggerFactory.CreateLogger<BioEnrollmentBatchFailureStateFilter>();
    }

    public void OnStateElection(ElectStateContext context)
    {
        // Only failures of the batch runner's job are handled; every other state transition and
        // job type passes through untouched.
        if (context.CandidateState is not FailedState failedState
            || !TryGetRun(context.BackgroundJob?.Job, out var run))
            return;

        try
        {
            // Runs at most MaxAttempts times, sleeping 200 then 400 ms; any exception is retried,
            // not only database ones.
            for (var attempt = 1;; attempt++)
                try
                {
                    SuspendBatchOfFailedJob(run, failedState.Exception);
                    break;
                }
                catch (Exception deadlock) when (attempt < MaxAttempts)
                {
                    logger.LogWarning(deadlock,
                        "BioEnrollmentBatch {BatchId}: suspension after its job failed did not succeed (attempt {Attempt}); retrying",
                        run.BatchId, attempt);
                    // Thread.Sleep blocks the state election thread, which is why the attempts and
                    // delays are kept small.
                    Thread.Sleep(TimeSpan.FromMilliseconds(200 * attempt));
                }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "BioEnrollmentBatch {BatchId}: could not be suspended after its job failed",
                run.BatchId);
        }
    }

    /// <summary>
    ///     The runner's job takes a <see cref="BioEnrollmentBatchRun" /> argument, serialized as a JSON
    ///     {BatchId, RunGeneration} object. Jobs enqueued before RunGeneration existed carry only the BatchId
    ///     (a JSON string, which deserializes as a Guid), so both shapes must be handled while such a job may
    ///     still be queued across a deployment.
    /// </summary>
    public static bool TryGetRun(Job? job, out BioEnrollmentBatchRun? run)
    {
        run = null;
        // An argument-less job or one of another type cannot name a batch, so it is ignored.
        if (job?.Type != typeof(BioEnrollmentBatchJob) || job.Args.Count == 0)
            return false;

        // A fresh run is built rather than returning the deserialized argument; a legacy Guid
        // argument is mapped to generation 0.
        run = job.Args[0] switch
        {
            BioEnrollmentBatchRun current => new BioEnrollmentBatchRun
                { BatchId = current.BatchId, RunGeneration = current.RunGeneration },
            Guid batchIdOnly => new BioEnrollmentBatchRun { BatchId = batchIdOnly, RunGeneration = 0 },
            _ => null
        };

        return run != null;
    }

    /// <returns>
    ///     false if the batch is no longer <c>Running</c>, or is <c>Running</c> under a different
    ///     generation than the failed job's: then the failed job is an orphan of an earlier run.
    /// </returns>
    public bool SuspendBatchOfFailedJob(BioEnrollmentBatchRun run, Exception exception)
    {
        using var scope = serviceScopeFactory.CreateScope();

        var batchesRepository = scope.ServiceProvider.GetRequiredService<BioEnrollmentBatchesRepository>();

        var entitiesRepository = scope.ServiceProvider.GetRequiredService<EntitiesRepository>();

        var dbContext = scope.ServiceProvider.GetRequiredService<AppDbContext>();

        var now = scope.ServiceProvider.GetRequiredService<ITimeProvider>().Now;

        // The suspension and its event commit together, so a batch is never suspended without the
        // event, nor the event recorded for a batch left running.
        using var transaction = dbContext.Database.BeginTransaction();

        // Returning before Commit disposes the transaction, rolling back anything started in it.
        if (!batchesRepository.TrySuspendAfterJobFailure(run.BatchId, run.RunGeneration, now, out var ownerUserId))
            return false;

        entitiesRepository.AddEvent(null, EventTypes.BioEnrollmentBatchSuspended,
            EntityTypes.BioEnrollmentBatch, run.BatchId, new SubscriptionSpecifier(ownerUserId),
            $"the batch job failed ({exception?.GetType().FullName ?? "unknown error"})");

        dbContext.SaveChanges();

        transaction.Commit();

        logger.LogError(exception, "BioEnrollmentBatch {BatchId} suspended: its job failed", run.BatchId);

        return true;
    }
}
