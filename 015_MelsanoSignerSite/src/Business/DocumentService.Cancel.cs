/*
 * Cancels a document that is neither canceled nor expired by clearing its users' pending flags,
 * recording the status, reason and acting agent, logging an event, notifying, and resetting
 * pending flow actions before one save. Background jobs for unsent notifications, matching
 * webhooks and, when enabled, Telrivik sessions are enqueued only after that save.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    public async Task CancelAsync(Document doc, string reason)
    {
        // The canceled check runs first, so a document that is both canceled and expired reports
        // as canceled.
        if (doc.IsCanceled)
        {
            throw exception.Api(ErrorCodes.SpecificDocumentCanceled);
        }
        if (doc.IsExpired)
        {
            throw exception.Api(ErrorCodes.DocumentIsExpired);
        }

        var agent = business.CurrentAgent;
        var now = timeService.GetDateNow();
        // No user stays pending on a canceled document.
        doc.DocumentUsers.ForEach(du => du.IsPending = false);
        doc.UpdateDate = now;
        doc.Status = DocumentStatus.Canceled;
        doc.StatusUpdatedById = agent.Id;
        doc.StatusUpdateReason = reason;
        if (doc.FolderId != null)
            doc.Folder.UpdateDate = now;
        business.AddEvent(EventTypes.DocumentCanceled, doc, reason);

        await notificationService.NotifyCanceledDocumentAsync(doc, agent, reason);
        await flowActionService.ResetPendingActionsAsync(doc);

        await dbContext.SaveChangesAsync();

        enqueueNotSentNotifications(doc);
        // Loads the subscription by id when the navigation property is null.
        var subscription = doc.Subscription ?? await subscriptionRepository.SelectByIdAsync(doc.SubscriptionId);
        if (await webhookService.HasWebhooksAsync(subscription))
        {
            var webhooks = await webhookService.GetWebhooksAsync(subscription);

            // Each webhook accepting cancel events gets its own job.
            foreach (var webhook in webhooks.Where(w => w.Accepts(WebhookTypes.DocumentCanceled)))
            {
                jobScheduler.Enqueue<IWebhookJob>(j => j.RunDocumentCanceledAsync(doc.Id, webhook.Id, JobCancellationToken.Null));
            }
        }

        if (telrivikConfig.Enabled)
        {
            jobScheduler.Enqueue<ICancelTelrivikSessionsJob>(j =>
                j.RunForDocumentAsync(doc.SubscriptionId, doc.Id, null, JobCancellationToken.Null));
        }
    }
}
