/*
 * Access-update jobs for documents, folders and subscriptions. Only the method that takes a
 * document list is routed to the Critical queue; the others carry no queue attribute.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface IUpdateUsersAccessJob
{
    [Queue(HangfireQueues.Critical)]
    Task RunUpdateDocumentUsers(IEnumerable<Guid> documentIds, IJobCancellationToken ct);
    /// <summary>
    /// Batch variant that takes a single string id instead of the list of document ids.
    /// </summary>
    Task RunUpdateDocumentUsersBatch(string argsBlobStorageId, IJobCancellationToken ct);
    Task RunUpdateFolderAccesses(Guid folderId, IJobCancellationToken ct);
    Task RunUpdateFolderAccessesAndDocuments(Guid folderId, IJobCancellationToken ct);
    Task RunUpdateSubscriptionAccesses(Guid subscriptionId, IJobCancellationToken ct);
    Task RunUpdateSubscriptionAccess(Guid subscriptionId, Guid userId, IJobCancellationToken ct);
}
