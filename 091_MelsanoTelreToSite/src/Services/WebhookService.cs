/*
 * Creates a pending webhook notification for a document event and returns an action that enqueues
 * the notification's delivery job. When the document's subscription has webhooks disabled, nothing
 * is stored and a shared empty action is returned. Callers can therefore always invoke the result.
 * Otherwise the notification entity is added through EntitiesRepository. The returned action
 * captures its Id for the job queue, so callers should run it only after their changes are saved.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Jobs;
using System;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services
{
    public class WebhookService
    {
        private readonly SubscriptionCache subscriptionCache;
        private readonly EntitiesRepository entitiesRepository;

        public WebhookService(
            SubscriptionCache subscriptionCache,
            EntitiesRepository entitiesRepository
        )
        {
            this.subscriptionCache = subscriptionCache;
            this.entitiesRepository = entitiesRepository;
        }

        /// <summary>
        /// A single empty action shared by every call where webhooks are disabled, so the caller
        /// never receives null.
        /// </summary>
        private Action noOperation = new Action(() =>
        {
        });

        public async Task<Action> CreatePendingNotificationAsync(WebhookEventTypes type, Document document)
        {
            var subscription = await subscriptionCache.GetAsync(document.SubscriptionId);
            if (!subscription.IsWebhookEnabled)
            {
                return noOperation;
            }

            var notification = new WebhookNotification
            {
                Id = Util.NewId(),
                Type = type,
                EntityType = EntityTypes.Document,
                EntityId = document.Id,
                DateEmitted = DateTimeOffset.Now,
                SubscriptionId = document.SubscriptionId
            };
            // The job gets only the notification Id through the closure below, so the entity must
            // exist in the database when the job runs.
            await entitiesRepository.AddEntityAsync(notification);

            return new Action(() =>
            {
                // After DB changes were committed
                SendWebhookNotificationJob.Enqueue(notification.Id);
            });
        }
    }
}
