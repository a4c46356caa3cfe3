/*
 * Subscription access that also carries the full SubscriptionModel, which satisfies the engine's
 * detailed access interface for that model type.
 */
using Melsano.Audit.Api.Subscriptions;
using Melsano.Spa.Api.Authorization;

namespace Melsano.Audit.Api.Authorization
{
    public class SubscriptionAccessDetailedModel : SubscriptionAccessModel, ISubscriptionAccessDetailedModel<SubscriptionModel>
    {
        public SubscriptionModel Subscription { get; set; }
    }
}
