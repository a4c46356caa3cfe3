/*
 * Hangfire job contract that takes a batch Guid and has no attributes of its own.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface IRestorationBatchJob
{
    Task RunAsync(Guid batchId, IJobCancellationToken ct);
}
