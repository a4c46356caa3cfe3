/*
 * Exposes a settable subscription whose type is whichever EngineSubscriptionModel subtype the
 * implementer picks.
 */
using Melsano.Spa.Api.Subscriptions;

namespace Melsano.Spa.Api.Authorization
{
    public interface ISubscriptionAccessDetailedModel<TSubscriptionModel> where TSubscriptionModel : EngineSubscriptionModel
    {
        TSubscriptionModel Subscription { get; set; }
    }
}
