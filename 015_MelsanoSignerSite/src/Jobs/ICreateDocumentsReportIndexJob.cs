/*
 * A low-queue index job with up to three retries, where an overlapping run fails at once on the
 * zero-timeout lock.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface ICreateDocumentsReportIndexJob
{
    [AutomaticRetry(Attempts = 3)]
    [DisableConcurrentExecution(timeoutInSeconds: 0)]
    [Queue("low")]
    Task RunAsync(IJobCancellationToken jct);
}
