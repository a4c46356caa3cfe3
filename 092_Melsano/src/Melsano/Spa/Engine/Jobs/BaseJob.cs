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
    /// Runs the work. A failure is logged; it is rethrown (so Hangfire retries the job) only when throwOnError is set.
    /// A long-running job (one that waits on an outside endpoint) runs and logs the same way.
    /// </summary>
    protected async Task RunAsync(string? args, IJobCancellationToken? jobCancellationToken, Func<CancellationToken, Task> work, bool throwOnError = true, bool longRunning = false)
    {
        var jobName = GetType().Name;
        var location = ExecutionLocator.GetCurrentLocation();
        var ct = jobCancellationToken?.ShutdownToken ?? CancellationToken.None;
        Logger.LogInformation(EventIds.JobStarted, null, "Job {JobName} started ({JobArgs}) on {Location}", jobName, args, location);
        try
        {
            await work(ct);
            Logger.LogInformation(EventIds.JobCompleted, null, "Job {JobName} completed ({JobArgs})", jobName, args);
        }
        catch (Exception ex)
        {
            Logger.LogError(EventIds.JobError, ex, "Job {JobName} failed ({JobArgs}) on {Location}", jobName, args, location);
            if (throwOnError)
            {
                throw;
            }
        }
    }
}
