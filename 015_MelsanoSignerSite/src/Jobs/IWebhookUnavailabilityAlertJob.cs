/*
 * Parameterless alert job with no retries; it fails immediately if another instance holds the
 * lock.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface IWebhookUnavailabilityAlertJob
{
    [AutomaticRetry(Attempts = 0)]
    [DisableConcurrentExecution(timeoutInSeconds: 0)]
    Task RunAsync(IJobCancellationToken ct);
}
