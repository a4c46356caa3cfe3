/*
 * Declares the identifier-synchronization Hangfire job on the "low" queue, never retried and
 * failing immediately when another run holds its lock.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Signer.Site.Services;

namespace Melsano.Signer.Site.Jobs
{
    public interface ISynchronizeIdentifiersJob
    {
        [AutomaticRetry(Attempts = 0)]
        [DisableConcurrentExecution(timeoutInSeconds: 0)]
        [Hangfire.Queue("low")]
        Task RunAsync(IJobCancellationToken ct);
    }
}
