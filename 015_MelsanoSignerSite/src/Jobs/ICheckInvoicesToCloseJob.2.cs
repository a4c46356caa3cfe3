/*
 * Invoice check job with retries off; a lock timeout of 0 makes an overlapping run fail at once
 * instead of waiting.
 */
using System.Threading.Tasks;
using Hangfire;
using Hangfire.Server;

namespace Melsano.Signer.Site.Jobs
{
    public interface ICheckInvoicesToCloseJob
    {
        [AutomaticRetry(Attempts = 0)]
        [DisableConcurrentExecution(timeoutInSeconds: 0)]
        Task RunAsync(IJobCancellationToken ct); 
    }
}
