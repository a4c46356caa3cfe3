/*
 * Never retried automatically, and a run fails immediately if another run holds the lock.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface ICheckInvoicesToCloseJob
{
    [AutomaticRetry(Attempts = 0)]
    [DisableConcurrentExecution(timeoutInSeconds: 0)]
    Task RunAsync(IJobCancellationToken ct);
}
