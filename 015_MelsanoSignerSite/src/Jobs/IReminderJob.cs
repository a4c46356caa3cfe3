/*
 * Low-queue parameterless job without retries; a run that overlaps another fails immediately.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

[Queue(HangfireQueues.Low)]
public interface IReminderJob
{
    [AutomaticRetry(Attempts = 0)]
    [DisableConcurrentExecution(timeoutInSeconds: 0)]
    Task RunAsync(IJobCancellationToken ct);
}
