/*
 * Declares Hangfire jobs that restore documents, or only their status, for an agent; the status
 * variant can also clear expiration dates of expired documents.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Hangfire;

namespace Melsano.Signer.Site.Jobs
{
    public interface IRestoreDocumentsJob
    {
        Task RunAsync(Guid agentId, IEnumerable<Guid> documentIds, IJobCancellationToken ct);
        Task RunRestoreStatusAsync(Guid agentId, IEnumerable<Guid> documentIds, bool removeExpirationDateForExpiredDocs, IJobCancellationToken ct);
    }
}
