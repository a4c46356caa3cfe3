/*
 * Parameterless import job with no retries; an overlapping run fails at once on the lock.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface IWebhookSettingsImportJob
{
    [AutomaticRetry(Attempts = 0)]
    [DisableConcurrentExecution(timeoutInSeconds: 0)]
    Task RunAsync(IJobCancellationToken ct);
}
