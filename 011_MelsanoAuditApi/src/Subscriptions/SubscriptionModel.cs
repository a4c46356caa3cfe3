/*
 * Engine subscription model, reused unchanged under this API's namespace.
 */
using Melsano.Spa.Api.Subscriptions;

namespace Melsano.Audit.Api.Subscriptions
{
    public class SubscriptionModel : EngineSubscriptionModel
    {
    }
}
