/*
 * Gateway invoice generation is retried up to ten times and waits at most 60 seconds for the
 * method-wide lock.
 */
using System.Threading.Tasks;
using Hangfire;
using Hangfire.Server;

namespace Melsano.Signer.Site.Jobs
{
    public interface IGenerateGatewayInvoiceJob
    {
        [DisableConcurrentExecution(timeoutInSeconds: 60)]
        [AutomaticRetry(Attempts = 10)]
        Task RunAsync(int invoiceId, IJobCancellationToken ct);
    }
}
