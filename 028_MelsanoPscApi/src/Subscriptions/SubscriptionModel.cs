/*
 * Reuses EngineSubscriptionModel unchanged under this API's namespace.
 */
using Melsano.Spa.Api.Subscriptions;

namespace Melsano.Psc.Api.Subscriptions
{
    public class SubscriptionModel : EngineSubscriptionModel
    {
    }
}
