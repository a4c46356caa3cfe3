/*
 * A Hangfire job run per batch id, routed to the critical queue.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

[Queue("critical")]
public interface IBatchElectronicSignatureJob
{
    Task RunAsync(Guid batchId, IJobCancellationToken ct);
}
