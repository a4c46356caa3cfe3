/*
 * Parameterless job that is never retried; if another instance holds the lock, it fails
 * immediately.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface INotificationCleanupJob
{
    [AutomaticRetry(Attempts = 0)]
    [DisableConcurrentExecution(timeoutInSeconds: 0)]
    Task RunAsync(IJobCancellationToken ct);
}
