/*
 * Fixes the engine subscription access model to Roles; the detailed variant adds the
 * SubscriptionModel itself for ISubscriptionAccessDetailedModel.
 */
using Melsano.TelreTo.Api.Subscriptions;
using Melsano.Spa.Api.Authorization;

namespace Melsano.TelreTo.Api.Authorization
{
    public class SubscriptionAccessModel : EngineSubscriptionAccessModel<Roles>
    {

    }

    public class SubscriptionAccessDetailedModel : SubscriptionAccessModel, ISubscriptionAccessDetailedModel<SubscriptionModel>
    {
        public SubscriptionModel Subscription { get; set; }
    }
}
