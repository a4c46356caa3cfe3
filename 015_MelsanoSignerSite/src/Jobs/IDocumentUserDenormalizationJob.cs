/*
 * Parameterless Low-queue job that is retried up to three times; with a lock timeout of 0, a run
 * that overlaps another fails at once on the lock, and that failure counts against the retries.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface IDocumentUserDenormalizationJob
{
    [AutomaticRetry(Attempts = 3)]
    [DisableConcurrentExecution(timeoutInSeconds: 0)]
    [Queue(HangfireQueues.Low)]
    Task RunAsync(IJobCancellationToken jct);
}
