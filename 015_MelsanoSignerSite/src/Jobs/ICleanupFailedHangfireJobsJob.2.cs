/*
 * Failed-job cleanup with no automatic retry; a run started while another holds the lock fails
 * immediately.
 */
using System.Threading.Tasks;
using Hangfire;
using Hangfire.Server;

namespace Melsano.Signer.Site.Jobs
{
    public interface ICleanupFailedHangfireJobsJob
    {
        [AutomaticRetry(Attempts = 0)]
        [DisableConcurrentExecution(timeoutInSeconds: 0)]
        Task RunAsync(IJobCancellationToken ct);
    }
}
