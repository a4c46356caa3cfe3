/*
 * Notification cleanup with no retries; an overlapping run fails immediately on the zero-second
 * lock timeout.
 */
using System.Threading.Tasks;
using Hangfire;
using Hangfire.Server;

namespace Melsano.Signer.Site.Jobs
{
    public interface INotificationCleanupJob
    {
        [AutomaticRetry(Attempts = 0)]
        [DisableConcurrentExecution(timeoutInSeconds: 0)]
        Task RunAsync(IJobCancellationToken ct);
    }
}
