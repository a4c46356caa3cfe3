/*
 * A Hangfire job without automatic retries; an overlapping run fails immediately on the lock.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface ICleanupFailedHangfireJobsJob
{
    [AutomaticRetry(Attempts = 0)]
    [DisableConcurrentExecution(timeoutInSeconds: 0)]
    Task RunAsync(IJobCancellationToken ct);
}
