/*
 * Uses the shared engine subscription model unchanged in this namespace.
 */
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Spa.Api.Subscriptions;

namespace Melsano.Amplia.Api.Subscriptions
{
    public class SubscriptionModel : EngineSubscriptionModel
    {
    }
}
