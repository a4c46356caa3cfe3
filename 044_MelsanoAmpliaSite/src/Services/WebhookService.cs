/*
 * Records a pending webhook notification for an order event, but only when the order's
 * subscription has webhooks enabled. The notification is stamped with a new id and the current
 * time from the time provider. It is handed to the entities repository and returned, so the caller
 * can dispatch it.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Entities;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.Services
{
    public class WebhookService
    {
        private readonly SubscriptionCache subscriptionCache;
        private readonly Entities.EntitiesRepository entitiesRepository;
        private readonly Abstractions.ITimeProvider timeProvider;

        public WebhookService(SubscriptionCache subscriptionCache, Entities.EntitiesRepository entitiesRepository, Abstractions.ITimeProvider timeProvider)
        {
            this.subscriptionCache = subscriptionCache;
            this.entitiesRepository = entitiesRepository;
            this.timeProvider = timeProvider;
        }

        /// <summary>
        /// Returns null, with no entity created, when webhooks are disabled. Otherwise the returned
        /// notification is the same object added to the repository.
        /// </summary>
        public async Task<WebhookNotification?> CreatePendingNotificationIfNeededAsync(WebhookEventTypes type, Order order)
        {
            var sub = await this.subscriptionCache.GetAsync(order.SubscriptionId);
            if(!sub.IsWebhookEnabled) return null;

            var notification = new WebhookNotification()
            {
                Id = this.entitiesRepository.CreateId(),
                Type = type,
                EntityType = EntityTypes.Order,
                EntityId = order.Id,
                DateEmitted = this.timeProvider.Now,
                SubscriptionId= order.SubscriptionId,
            };

            await this.entitiesRepository.AddEntityAsync(notification);
            
            return notification;
        }
    }
}
