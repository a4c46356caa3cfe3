/*
 * Parameterless cleanup job with no retries; a run that overlaps another fails at once on the
 * lock.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface IPaymentGatewayOperationCleanupJob
{
    [AutomaticRetry(Attempts = 0)]
    [DisableConcurrentExecution(timeoutInSeconds: 0)]
    Task RunAsync(IJobCancellationToken ct);
}
