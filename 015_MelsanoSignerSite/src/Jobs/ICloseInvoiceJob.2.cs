/*
 * Per-invoice close job; Hangfire's lock is keyed by method, not invoice id, so any concurrent
 * close waits up to 60 seconds.
 */
using System.Threading.Tasks;
using Hangfire;
using Hangfire.Server;

namespace Melsano.Signer.Site.Jobs
{
    public interface ICloseInvoiceJob
    {
        [DisableConcurrentExecution(timeoutInSeconds: 60)]
        Task RunAsync(int invoiceId, IJobCancellationToken ct);
    }
}
