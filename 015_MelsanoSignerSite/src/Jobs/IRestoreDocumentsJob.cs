/*
 * Two jobs that each take an agent and a set of document ids; Hangfire stores the ids as JSON at
 * enqueue time, so later changes to the caller's collection don't reach the job.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface IRestoreDocumentsJob
{
    Task RunAsync(Guid agentId, IEnumerable<Guid> documentIds, IJobCancellationToken ct);
    
    Task RunRestoreStatusAsync(Guid agentId, IEnumerable<Guid> documentIds, bool removeExpirationDateForExpiredDocs, IJobCancellationToken ct);
}
