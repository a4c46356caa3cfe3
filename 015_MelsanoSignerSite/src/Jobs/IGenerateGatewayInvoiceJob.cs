/*
 * Job that takes an invoice id and is retried up to 10 times; it waits at most 60 seconds for a
 * concurrent run's lock before failing.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface IGenerateGatewayInvoiceJob
{
    [AutomaticRetry(Attempts = 10)]
    [DisableConcurrentExecution(60)]
    Task RunAsync(int invoiceId, IJobCancellationToken ct);
}
