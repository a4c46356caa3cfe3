/*
 * A batch signature job with initialize and complete calls per batch id, on the critical queue.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

[Queue("critical")]
public interface IBatchSignatureJob
{
    Task InitializeBatchAsync(Guid batchId, IJobCancellationToken ct);
    Task CompleteBatchAsync(Guid batchId, IJobCancellationToken ct);
}
