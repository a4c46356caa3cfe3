/*
 * Moves documents into a subscription and optional folder, one at a time or in batches, and pauses
 * and resumes documents, with batch approve and refuse handed to a shared helper. Each change is
 * written to the database first, and background jobs for access updates, notifications and
 * webhooks are enqueued only after that save. Batch methods check permissions and run the change
 * for each document separately, recording a per-item result instead of stopping at the first
 * failure. Resuming can clear a passed expiration date; if the date still lies in the past, the
 * document is expired instead of being resumed.
 */
using System.Security.Claims;
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Approval;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Refusal;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Spa.Engine.Authorization;
using ApiException = Melsano.Signer.Site.Classes.ApiException;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    public async Task<List<BatchItemResultModel>> MoveBatchToFolderAsync(MoveDocumentBatchRequest request, ClaimsPrincipal claims)
    {
        // folder can be null, in which case the documents end up with no folder inside the
        // returned subscription.
        var (sub, folder) = await folderService.GetOrCreateFolderToAddDocAsync(request.OrganizationId, request.FolderId, claims, request.NewFolderName);
        // Only documents actually found are iterated, so a requested id with no matching document
        // gets no entry in the results.
        var docs = await documentRepository.SelectByIdsAsync(request.Documents);
        var results = new List<BatchItemResultModel>();

        foreach (var doc in docs)
        {
            try
            {
                // A denied permission throws, and one of the catch blocks below turns it into a
                // failed result so the loop goes on with the next document.
                await authService.RequirePermissionAsync(claims, doc, Permissions.protected_document_createFolder);
                await moveAsync(sub, folder, doc);
                results.Add(new() { Id = doc.Id, Success = true });
            }
            catch (ApiException ex)
            {
                logger.LogTrace(ex, "API error while moving document {DocId} to sub {SubId} folder {FolderId}", doc.Id, sub.Id, folder?.Id);
                results.Add(new() { Id = doc.Id, ErrorMessage = ex.ErrorMessage });
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are logged as errors and reported with the generic
                // localized server error text, not with their own message.
                logger.LogError(ex, "Error while moving document {DocId} to sub {SubId} folder {FolderId}", doc.Id, sub.Id, folder?.Id);
                results.Add(new() { Id = doc.Id, ErrorMessage = errorLocalizer[ErrorCodes.SERVER_ERROR.ToString()] });
            }
        }

        // A name with no folder id means a new folder was created, so the whole folder's accesses
        // are refreshed; this branch enqueues whether or not any move succeeded.
        if (request.NewFolderName != null && request.FolderId == null)
            jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateFolderAccesses(folder!.Id, JobCancellationToken.Null));
        else
        {
            if (results.Any(r => r.Success))
            {
                // Only the ids of successful moves are saved, and the job is given the returned
                // storage id instead of the list itself.
                var argsStorageId = await jsonService.SaveMultipleDocumentsJobArgumentsAsync(results.Where(r => r.Success).Select(r => r.Id).ToList());
                jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateDocumentUsersBatch(argsStorageId, JobCancellationToken.Null));
            }
        }

        return results;
    }

    public async Task<List<BatchItemResultModel>> ApproveBatchAsync(BatchApprovalRequest request)
    {
        // RefuseBatchAsync calls the same helper; the only difference is that it passes
        // request.Reason where this passes null.
        var response = await approveBatchAsync(request.DocumentIds, request.DisableNotifications, null, request.Ticket);

        return response;
    }

    public async Task<List<BatchItemResultModel>> RefuseBatchAsync(BatchRefusalRequest request)
    {
        var response = await approveBatchAsync(request.DocumentIds, request.DisableNotifications, request.Reason, request.Ticket);

        return response;
    }

    public async Task MoveToFolderAsync(Document doc, MoveDocumentRequest request, ClaimsPrincipal claims)
    {
        var (sub, folder) = await folderService.GetOrCreateFolderToAddDocAsync(request.OrganizationId, request.FolderId, claims, request.NewFolderName);

        await moveAsync(sub, folder, doc);

        if (request.NewFolderName != null && request.FolderId == null)
            jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateFolderAccesses(folder!.Id, JobCancellationToken.Null));
        else
            jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateDocumentUsers(new List<Guid> { doc.Id }, JobCancellationToken.Null));
    }

    private async Task moveAsync(Subscription sub, Folder? folder, Document doc)
    {
        // The event is added before the fields change, so its text still holds the old
        // subscription and folder ids; doc.Subscription must be loaded here.
        business.AddEvent(EventTypes.DocumentMoved, doc, $"Document moved from {doc.Subscription.Id}/{doc.Folder?.Id} to {sub.Id}/{folder?.Id}");
        doc.FolderId = folder?.Id;
        doc.SubscriptionId = sub.Id;
        doc.UpdateDate = DateTimeOffset.Now;
        if (folder != null)
            folder.UpdateDate = DateTimeOffset.Now;

        // Each move is saved on its own, so in a batch the earlier successful moves stay saved
        // when a later document fails.
        await dbContext.SaveChangesAsync();
    }

    public async Task<List<BatchItemResultModel>> ResumeDocumentBatchAsync(ResumeDocumentBatchRequest request, ClaimsPrincipal user)
    {
        var docs = await documentRepository.SelectByIdsAsync(request.DocumentIds);
        var results = new List<BatchItemResultModel>();

        foreach (var doc in docs)
        {
            try
            {
                await authService.RequirePermissionAsync(user, doc, Permissions.protected_document_resume);

                // An expiration equal to the current time already counts as passed.
                var hasPassedExpiration = doc.ExpirationDate.HasValue && doc.ExpirationDate.Value <= timeService.GetDateNow();

                // The date is removed only when the caller asked for it and it has passed; a
                // future expiration is kept even with the flag set.
                await ResumeAsync(doc, request.RemovePassedExpirationDates && hasPassedExpiration);
                results.Add(new BatchItemResultModel() { Id = doc.Id, Success = true });
            }
            catch (ApiException ex)
            {
                logger.LogTrace(ex, "API error while resuming document {DocumentId} in batch", doc.Id);
                results.Add(new BatchItemResultModel() { Id = doc.Id, ErrorMessage = ex.ErrorMessage });
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error while resuming document {DocumentId} in batch", doc.Id);
                // Unlike the catch above, this result carries neither Success nor an error
                // message.
                results.Add(new BatchItemResultModel() { Id = doc.Id });
            }
        }

        return results;
    }

    public async Task PauseAsync(Document doc, string? reason)
    {
        // The checks run in this order, so a document that is both paused and expired reports
        // DOCUMENT_ALREADY_PAUSED.
        if (!appGeneralConfig.EnableDocumentPause)
            throw exception.Api(ErrorCodes.DOCUMENT_PAUSE_DISABLED);

        if (doc.IsPaused)
            throw exception.Api(ErrorCodes.DOCUMENT_ALREADY_PAUSED);

        if (doc.IsConcluded)
            throw exception.Api(ErrorCodes.DOCUMENT_CONCLUDED);

        if (doc.Status == DocumentStatus.WaitingSigners)
            throw exception.Api(ErrorCodes.DOCUMENT_WAITING_SIGNERS);

        if (doc.IsCanceled)
            throw exception.Api(ErrorCodes.DOCUMENT_CANCELED);

        if (doc.IsRefused)
            throw exception.Api(ErrorCodes.DOCUMENT_REFUSED);

        if (doc.IsExpired)
            throw exception.Api(ErrorCodes.DOCUMENT_EXPIRED);

        var agent = business.CurrentAgent;
        var now = timeService.GetDateNow();

        doc.Status = DocumentStatus.Paused;
        doc.StatusUpdateReason = reason;
        doc.StatusUpdatedById = agent.Id;
        doc.UpdateDate = now;

        business.AddEvent(EventTypes.DocumentPaused, doc, reason);

        await notificationService.NotifyPausedDocumentAsync(doc, agent, reason);

        // The save comes after the event and notification calls, and all jobs are enqueued only
        // after it, so they run against the saved paused state.
        await dbContext.SaveChangesAsync();

        enqueueNotSentNotifications(doc);

        var webhookIds = await getWebhookIdsAsync(doc, WebhookTypes.DocumentPaused);

        foreach (var webhookId in webhookIds)
            jobScheduler.Enqueue<IWebhookJob>(j => j.RunDocumentPausedAsync(doc.Id, webhookId, JobCancellationToken.Null));
    }

    public async Task ResumeAsync(Document doc, bool removeExpirationDate = false)
    {
        if (!doc.IsPaused)
            throw exception.Api(ErrorCodes.DOCUMENT_NOT_PAUSED);

        var agent = business.CurrentAgent;
        var now = timeService.GetDateNow();

        // The date is cleared before the expiry check below, so a removed date can no longer cause
        // the document to expire.
        if (removeExpirationDate)
        {
            if (doc.ExpirationDate.HasValue)
                await removeExpirationDateAsync(doc);
        }

        // A resumed document always returns to Draft, whatever status it had before the pause.
        doc.Status = DocumentStatus.Draft;
        doc.StatusUpdateReason = null;
        doc.StatusUpdatedById = null;
        doc.UpdateDate = now;

        business.AddEvent(EventTypes.DocumentResumed, doc, null);

        // Uses the same now as above; for example, an expiration one minute in the past sends the
        // document to ExpireDocumentAsync.
        var isExpired = doc.ExpirationDate.HasValue && doc.ExpirationDate.Value <= now;

        if (isExpired)
        {
            await ExpireDocumentAsync(doc);
            // Returning here skips the resume notification, the requeued invites and the webhooks.
            return;
        }

        await notificationService.NotifyResumedDocumentAsync(doc, agent);

        // Pending action invites are loaded before the save and handed to the scheduler only after
        // it.
        var keptInvites = await notificationRepository.SelectPendingActionInvitesByDocumentIdAsync(doc.Id);

        await dbContext.SaveChangesAsync();

        enqueueNotSentNotifications(doc);

        keptInvites.ForEach(n => jobScheduler.Enqueue(n));

        var webhookIds = await getWebhookIdsAsync(doc, WebhookTypes.DocumentResumed);

        foreach (var webhookId in webhookIds)
            jobScheduler.Enqueue<IWebhookJob>(j => j.RunDocumentResumedAsync(doc.Id, agent.Id, webhookId, JobCancellationToken.Null));
    }

    private async Task removeExpirationDateAsync(Document doc)
    {
        // The snapshot is built before the date is cleared, so PreviousExpirationDate keeps the
        // old value.
        var eventJson = new DocumentEventInformationEditedDetailsJson
        {
            CurrentName = doc.Name,
            CurrentDescription = doc.Description,
            PreviousExpirationDate = doc.ExpirationDate,
            CurrentExpirationDate = null,
            HasChangedExpirationDate = true,
        };

        doc.ExpirationDate = null;
        // The expiration date and its job id are cleared together.
        doc.ExpireDocumentJobId = null;

        // The event details are stored as a JSON blob, and the event text refers to them only
        // through the returned id.
        var jsonBlobId = await jsonService.UpdateAsync(BlobStorageFolders.EventDetails, null, eventJson);

        business.AddEvent(EventTypes.DocumentEventInformationEdited, doc, $"jsonBlobId:{jsonBlobId}");

        logger.LogInformation("Removed expiration date of document {DocumentId} on resume", doc.Id);
    }

    private async Task<List<Guid>> getWebhookIdsAsync(Document doc, WebhookTypes type)
    {
        // The loaded navigation is used when present; otherwise the subscription is loaded by
        // SubscriptionId.
        var subscription = doc.Subscription ?? await subscriptionRepository.SelectByIdAsync(doc.SubscriptionId);
        var hasWebhooks = await webhookService.HasWebhooksAsync(subscription);

        // When the subscription has no webhooks, the list is never fetched.
        if (!hasWebhooks)
            return [];

        var webhooks = await webhookService.GetWebhooksAsync(subscription);

        // Only webhooks that accept this type are kept, and each returned id gets its own webhook
        // job.
        return webhooks.Where(w => w.Accepts(type)).Select(w => w.Id).ToList();
    }
}
