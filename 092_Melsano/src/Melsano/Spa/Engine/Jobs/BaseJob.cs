using Hangfire;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Services;

namespace Melsano.Spa.Engine.Jobs;

/// <summary>
/// Base of the background jobs: runs the job's work with Hangfire's cancellation, logging its start, end and
/// failure with the job's name, its arguments and where it runs.
/// </summary>
public abstract class BaseJob
{
    protected readonly ILogger Logger;
    protected readonly IExecutionLocator ExecutionLocator;

    protected BaseJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator)
    {
        Logger = loggerFactory.CreateLogger(GetType());
        ExecutionLocator = executionLocator;
    }

    /// <summary>
    /// How long a run with useLock waits for a run of the same job and scope to end before it fails.
    /// </summary>
    protected static readonly TimeSpan LockTimeout = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Runs the work. A failure is logged; it is rethrown (so Hangfire retries the job) only when throwOnError is set
    /// and unhandledExceptionSwallowed is not. A long-running job (one that waits on an outside endpoint) runs and logs
    /// the same way. With useLock the work runs under Hangfire's distributed lock on the job type and loggingScopeId,
    /// so two runs of the same job for the same scope do not overlap.
    /// </summary>
    protected async Task RunAsync(string? loggingScopeId, IJobCancellationToken? jobCancellationToken, Func<CancellationToken, Task> work,
        bool throwOnError = true, bool longRunning = false, bool useLock = false, bool unhandledExceptionSwallowed = false)
    {
        var jobName = GetType().Name;
        var location = ExecutionLocator.GetCurrentLocation();
        var ct = jobCancellationToken?.ShutdownToken ?? CancellationToken.None;
        Logger.LogInformation(EventIds.JobStarted, null, "Job {JobName} started ({JobArgs}) on {Location}", jobName, loggingScopeId, location);
        try
        {
            if (useLock)
            {
                using var connection = JobStorage.Current.GetConnection();
                using var distributedLock = connection.AcquireDistributedLock($"{GetType().FullName}:{loggingScopeId}", LockTimeout);
                await work(ct);
            }
            else
            {
                await work(ct);
            }
            Logger.LogInformation(EventIds.JobCompleted, null, "Job {JobName} completed ({JobArgs})", jobName, loggingScopeId);
        }
        catch (Exception ex)
        {
            Logger.LogError(EventIds.JobError, ex, "Job {JobName} failed ({JobArgs}) on {Location}", jobName, loggingScopeId, location);
            if (throwOnError && !unhandledExceptionSwallowed)
            {
                throw;
            }
        }
    }
}
