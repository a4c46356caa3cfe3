/*
 * Holds a subscription model plus its role values and parent role names, with the model
 * constrained to EngineSubscriptionModel or a subclass; the non-generic subclass fixes the types
 * to Subscriptions.SubscriptionModel and Roles.
 */
using Melsano.Spa.Api.Subscriptions;
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.Authorization
{
    public class SubscriptionAccessDetailedModel<TSubscriptionModel, TRoles>
        where TSubscriptionModel : EngineSubscriptionModel
    {
        public TSubscriptionModel Subscription { get; set; }
        public IEnumerable<TRoles> Roles { get; set; }
        public IEnumerable<string> ParentRoles { get; set; }
    }
    public class SubscriptionAccessDetailedModel : SubscriptionAccessDetailedModel<Subscriptions.SubscriptionModel, Roles>
    {
    }
}
