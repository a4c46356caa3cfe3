using System.Threading.Tasks;
using Hangfire;
using Hangfire.Server;

namespace Melsano.Signer.Site.Jobs
{
    /// <summary>
    /// Cloud signature session cleanup with retries off; the zero-second lock timeout makes an
    /// overlapping run fail immediately.
    /// </summary>
    public interface ICloudSignatureSessionCleanupJob
    {
        [AutomaticRetry(Attempts = 0)]
        [DisableConcurrentExecution(timeoutInSeconds: 0)]
        Task RunAsync(IJobCancellationToken ct);
    }
}
