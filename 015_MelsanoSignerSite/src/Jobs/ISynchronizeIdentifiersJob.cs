/*
 * Parameterless Low-queue job without retries; an overlapping run fails on the lock at once.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface ISynchronizeIdentifiersJob
{
    [AutomaticRetry(Attempts = 0)]
    [DisableConcurrentExecution(timeoutInSeconds: 0)]
    [Queue(HangfireQueues.Low)]
    Task RunAsync(IJobCancellationToken ct);
}
