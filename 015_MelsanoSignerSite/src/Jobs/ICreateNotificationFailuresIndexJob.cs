/*
 * Carries the same attributes as the documents report index job: low queue, three retries and no
 * overlapping runs.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface ICreateNotificationFailuresIndexJob
{
    [AutomaticRetry(Attempts = 3)]
    [DisableConcurrentExecution(timeoutInSeconds: 0)]
    [Queue("low")]
    Task RunAsync(IJobCancellationToken jct);
}
