/*
 * Hangfire contract on the critical queue with separate initialize and complete steps for a batch,
 * each keyed by batch id.
 */
using System;
using System.Threading.Tasks;
using Hangfire;

namespace Melsano.Signer.Site.Jobs
{
    [Queue("critical")]
    public interface IBatchSignatureJob
    {
        Task InitializeBatchAsync(Guid batchId, IJobCancellationToken ct);

        Task CompleteBatchAsync(Guid batchId, IJobCancellationToken ct);
    }
}
