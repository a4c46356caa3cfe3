/*
 * Declares the reminder Hangfire job on the "low" queue: never retried, and failing at once if
 * another run holds its lock.
 */
using Hangfire;
using Melsano.Signer.Site.Services;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Jobs
{
    [Hangfire.Queue("low")]
    public interface IReminderJob
    {
        [AutomaticRetry(Attempts = 0)]
        [DisableConcurrentExecution(timeoutInSeconds: 0)]
        Task RunAsync(IJobCancellationToken ct);
    }
}
