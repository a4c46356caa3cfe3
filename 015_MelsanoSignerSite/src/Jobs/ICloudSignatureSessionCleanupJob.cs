/*
 * A cleanup job without automatic retries, where a concurrent run fails immediately on the lock.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface ICloudSignatureSessionCleanupJob
{
    [AutomaticRetry(Attempts = 0)]
    [DisableConcurrentExecution(timeoutInSeconds: 0)]
    Task RunAsync(IJobCancellationToken ct);
}
