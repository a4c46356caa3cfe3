/*
 * Each run waits up to 60 seconds for a single lock shared across all invoice ids.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface ICloseInvoiceJob
{
    [DisableConcurrentExecution(timeoutInSeconds: 60)]
    Task RunAsync(int invoiceId, IJobCancellationToken ct);
}
