/*
 * A low-queue job whose run fails at once if the zero-timeout lock is held, which counts toward
 * its three retries.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface ICheckInstanceSignatureCertificateExpirationJob
{
    [AutomaticRetry(Attempts = 3)]
    [DisableConcurrentExecution(timeoutInSeconds: 0)]
    [Queue("low")]
    Task RunAsync(IJobCancellationToken ct);
}
