/*
 * Job that takes a charge id and, after a failure, is retried at most three times.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface IRefundPixPaymentJob
{
    [AutomaticRetry(Attempts = 3)]
    Task RunAsync(string chargeId, IJobCancellationToken ct);
}
