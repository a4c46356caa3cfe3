/*
 * Parameterless cleanup job, not retried, that fails at once when another run holds the lock.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface IWebhookDeliveryCleanupJob
{
    [AutomaticRetry(Attempts = 0)]
    [DisableConcurrentExecution(timeoutInSeconds: 0)]
    Task RunAsync(IJobCancellationToken ct);
}
