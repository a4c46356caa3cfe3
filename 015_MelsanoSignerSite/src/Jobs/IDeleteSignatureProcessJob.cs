/*
 * Low-queue Hangfire job contract that takes a token and a transfer-data blob name.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

[Queue(HangfireQueues.Low)]
public interface IDeleteSignatureProcessJob
{
    Task RunAsync(string token, string transferDataBlobName, IJobCancellationToken ct);
}
