using Melsano.TelreTo.Api;
using Melsano.Spa.Engine.Entities;

namespace Melsano.TelreTo.Site.Entities
{
    /// <summary>
    /// Represents the access an account has to a subscription
    /// </summary>
    public class SubscriptionAccess : EngineSubscriptionAccess<Subscription, Roles>
    {
    }
}
