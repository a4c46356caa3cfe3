/*
 * Declares the Hangfire jobs that deliver webhook events for closed invoices and for document
 * conclusion, refusal, approval, signing, cancellation, expiry, creation and deletion, all on the
 * "low" queue. Most events come in overload pairs: one takes only the event data, the other adds a
 * webhookId.
 */
using Hangfire;
using Melsano.Signer.Api.Webhooks;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Jobs
{
    [Hangfire.Queue("low")]
    public interface IWebhookJob
    {
        Task RunInvoiceClosedAsync(int invoiceId, IJobCancellationToken ct);
        Task RunDocumentConcludedAsync(Guid documentId, IJobCancellationToken ct);
        Task RunDocumentConcludedAsync(Guid documentId, Guid webhookId, IJobCancellationToken ct);

        /// <summary>
        /// Flow action and rule user ids are nullable here, unlike approval and signing, which
        /// require both a flow action id and a user id.
        /// </summary>
        Task RunDocumentRefusedAsync(Guid documentId, Guid? flowActionId, Guid? ruleUserId, IJobCancellationToken ct);
        Task RunDocumentRefusedAsync(Guid documentId, Guid? flowActionId, Guid? ruleUserId, Guid webhookId, IJobCancellationToken ct);

        Task RunDocumentApprovedAsync(Guid documentId, Guid flowActionId, Guid userId, IJobCancellationToken jct);
        Task RunDocumentApprovedAsync(Guid documentId, Guid flowActionId, Guid userId, Guid webhookId, IJobCancellationToken jct);

        Task RunDocumentSignedAsync(Guid documentId, Guid flowActionId, Guid userId, IJobCancellationToken jct);
        Task RunDocumentSignedAsync(Guid documentId, Guid flowActionId, Guid userId, Guid webhookId, IJobCancellationToken jct);

        Task RunDocumentCanceledAsync(Guid documentId, IJobCancellationToken ct);
        Task RunDocumentCanceledAsync(Guid documentId, Guid webhookId, IJobCancellationToken ct);

        Task RunDocumentExpiredAsync(Guid documentId, IJobCancellationToken ct);
        Task RunDocumentExpiredAsync(Guid documentId, Guid webhookId, IJobCancellationToken ct);

        /// <summary>
        /// Creation events take their document set through a blob storage id together with the
        /// subscription id.
        /// </summary>
        Task RunDocumentsCreatedAsync(string argsBlobStorageId, Guid subscriptionId, IJobCancellationToken ct);
        Task RunDocumentsCreatedAsync(string argsBlobStorageId, Guid subscriptionId, Guid webhookId, IJobCancellationToken ct);

        /// <summary>
        /// Deletion has a single form, with the webhook id optional and a DocumentsDeletedAction
        /// argument.
        /// </summary>
        Task RunDocumentDeletedAsync(string argsBlobStorageId, Guid subscriptionId, Guid? webhookId, DocumentsDeletedAction action, IJobCancellationToken jct);
    }
}
