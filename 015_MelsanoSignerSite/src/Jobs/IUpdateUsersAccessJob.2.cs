/*
 * Declares Hangfire jobs that recompute user access for documents, folders and subscriptions; the
 * document-list variant runs on the "critical" queue and the rest on the default queue.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Hangfire;

namespace Melsano.Signer.Site.Jobs
{
    public interface IUpdateUsersAccessJob
    {
        [Hangfire.Queue("critical")]
        Task RunUpdateDocumentUsers(IEnumerable<Guid> documentIds, IJobCancellationToken ct);
        /// <summary>
        /// Receives its arguments through a blob storage id rather than as a list of document ids.
        /// </summary>
        Task RunUpdateDocumentUsersBatch(string argsBlobStorageId, IJobCancellationToken ct);
        Task RunUpdateFolderAccesses(Guid folderId, IJobCancellationToken ct);
        Task RunUpdateFolderAccessesAndDocuments(Guid folderId, IJobCancellationToken ct);
        Task RunUpdateSubscriptionAccesses(Guid subscriptionId, IJobCancellationToken ct);
        Task RunUpdateSubscriptionAccess(Guid subscriptionId, Guid userId, IJobCancellationToken ct);
    }
}
