/*
 * Webhook jobs, one method per event, that all share the interface-level Low queue and retry
 * policy. A failure is retried up to 8 times, after 60 s, 5 min, 30 min, 1 h, 2 h, 4 h, 6 h and 10
 * h. A delivery that keeps failing therefore reaches the failed state after 84,960 seconds, about
 * 23.6 hours, of delays. Seven of the eleven events have a pair of overloads, one of which also
 * takes a webhookId.
 */
using Hangfire;
using Melsano.Signer.Api.Webhooks;

namespace Melsano.Signer.Site.Jobs;

[Queue(HangfireQueues.Low)]
[AutomaticRetry(
    Attempts = 8,
    DelaysInSeconds = new[] { 60, 300, 1800, 3600, 7200, 14400, 21600, 36000 },
    LogEvents = false)] // Suppress verbose retry logs
[WebhookJobContext]
public interface IWebhookJob
{
    Task RunInvoiceClosedAsync(int invoiceId, IJobCancellationToken ct);
    Task RunDocumentConcludedAsync(Guid documentId, IJobCancellationToken ct);
    Task RunDocumentConcludedAsync(Guid documentId, Guid webhookId, IJobCancellationToken ct);
    Task RunDocumentRefusedAsync(Guid documentId, Guid? flowActionId, Guid? ruleUserId, IJobCancellationToken ct);
    Task RunDocumentRefusedAsync(Guid documentId, Guid? flowActionId, Guid? ruleUserId, Guid webhookId, IJobCancellationToken ct);
    
    Task RunDocumentApprovedAsync(Guid documentId, Guid flowActionId, Guid userId, IJobCancellationToken jct);
    Task RunDocumentApprovedAsync(Guid documentId, Guid flowActionId, Guid userId, Guid webhookId, IJobCancellationToken jct);
    
    Task RunDocumentSignedAsync(Guid documentId, Guid flowActionId, Guid userId, IJobCancellationToken jct);
    Task RunDocumentSignedAsync(Guid documentId, Guid flowActionId, Guid userId, Guid webhookId, IJobCancellationToken jct);
    
    Task RunDocumentCanceledAsync(Guid documentId, IJobCancellationToken ct);
    Task RunDocumentCanceledAsync(Guid documentId, Guid webhookId, IJobCancellationToken ct);
    Task RunDocumentPausedAsync(Guid documentId, Guid webhookId, IJobCancellationToken ct);
    Task RunDocumentResumedAsync(Guid documentId, Guid resumedById, Guid webhookId, IJobCancellationToken ct);
    Task RunDocumentExpiredAsync(Guid documentId, IJobCancellationToken ct);
    Task RunDocumentExpiredAsync(Guid documentId, Guid webhookId, IJobCancellationToken ct);
    // Created and deleted events take a string id and the subscription instead of a document id.
    Task RunDocumentsCreatedAsync(string argsBlobStorageId, Guid subscriptionId, IJobCancellationToken ct);
    Task RunDocumentsCreatedAsync(string argsBlobStorageId, Guid subscriptionId, Guid webhookId, IJobCancellationToken ct);
    // The only event where webhookId is nullable and there is no second overload;
    // DocumentsDeletedAction is passed with the other arguments.
    Task RunDocumentDeletedAsync(string argsBlobStorageId, Guid subscriptionId, Guid? webhookId, DocumentsDeletedAction action, IJobCancellationToken jct);
}
