/*
 * Cancels a document on behalf of the current agent, rejecting documents that are already canceled
 * or expired. It stamps the status, reason and time, clears pending flags, logs an event,
 * notifies, and resets pending flow actions. Changes are saved before any background work is
 * enqueued, and those jobs receive only ids.
 */
using System;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Microsoft.EntityFrameworkCore;
using DocumentStatus = Melsano.Signer.Api.DocumentStatus;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    public async Task DeclineAsync(Document doc, string reason)
    {
        // Canceled is checked first, so a document both canceled and expired reports
        // ALREADY_CANCELED.
        if (doc.IsCanceled) throw this.exception.Api(ErrorCodes.ALREADY_CANCELED);

        if (doc.IsExpired) throw this.exception.Api(ErrorCodes.EXPIRED_DOCUMENT);

        Agent agent = this.business.CurrentAgent;
        DateTimeOffset dt = this.timeService.GetDateNow();

        doc.DocumentUsers.ForEach(du => du.IsPending = false);
        doc.UpdateDate = dt;
        doc.Status = DocumentStatus.Canceled;
        doc.StatusUpdatedById = agent.Id;
        doc.StatusUpdateReason = reason;

        // The folder is touched only when the document is filed, sharing the same timestamp dt.
        if (doc.FolderId is not null) doc.Folder.UpdateDate = dt;

        this.business.AddEvent(EventTypes.Canceled, doc, reason);

        await this.notificationService.NotifyCanceledDocumentAsync(doc, agent, reason);

        await this.flowActionService.ResetPendingActionsAsync(doc);

        await this.dbContext.SaveChangesAsync();
        this.enqueueNotSentNotifications(doc);

        // Loads the subscription by id when the navigation property is null.
        var sub = doc.Subscription ?? await subscriptionRepository.SelectByIdAsync(doc.SubscriptionId);

        if (!string.IsNullOrEmpty(sub.WebhookSettingsJsonStorageId))
        {
            var webhooks = await this.webhookService.GetWebhooksAsync(sub);

            // One job per webhook, skipped entirely without stored webhook settings.
            foreach (var webhook in webhooks)
                this.jobScheduler
                    .Enqueue<IWebhookJob>(j => j.RunDocumentCanceledAsync(doc.Id, webhook.Id, JobCancellationToken.Null));
        }

        // Enqueued only when telrivikConfig is enabled.
        if (this.telrivikConfig.Enabled)
            this.jobScheduler.Enqueue<ICancelTelrivikSessionsJob>(j => j.RunForDocumentAsync(doc.SubscriptionId, doc.Id,
                null, JobCancellationToken.Null));
    }
}
