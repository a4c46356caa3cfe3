/*
 * Binds the shared engine authorization and subscription-access types to this API's Roles and
 * RootRoles. The only thing added is the SubscriptionModel carried by the detailed access model.
 */
using Melsano.Psc.Api.Subscriptions;
using Melsano.Spa.Api.Authorization;

namespace Melsano.Psc.Api.Authorization
{
    public class AuthorizationData : EngineAuthorizationData<Roles>
    {
    }

    public class RootAuthorizationData : EngineRootAuthorizationData<RootRoles>
    {
    }

    public class SubscriptionAccessModel : EngineSubscriptionAccessModel<Roles>
    {
    }

    public class SubscriptionAccessDetailedModel :
        SubscriptionAccessModel,
        ISubscriptionAccessDetailedModel<SubscriptionModel>
    {
        public SubscriptionModel Subscription { get; set; }
    }
}
