/*
 * Subscription access entry that also carries the full subscription model, satisfying the engine's
 * detailed-access interface for SubscriptionModel.
 */
using Melsano.AmpliaRegNg.Api.Subscriptions;
using Melsano.Spa.Api.Authorization;

namespace Melsano.AmpliaRegNg.Api.Authorization
{
    public class SubscriptionAccessDetailedModel : SubscriptionAccessModel, ISubscriptionAccessDetailedModel<SubscriptionModel>
    {
        public SubscriptionModel Subscription { get; set; }
    }
}
