/*
 * Extends subscription access with its SubscriptionModel, as the detailed access interface
 * requires it.
 */
using Melsano.Spa.Api.Authorization;

namespace Melsano.Signer.Api.Authorization
{
    public class SubscriptionAccessDetailedModel : SubscriptionAccessModel, ISubscriptionAccessDetailedModel<SubscriptionModel>
    {
        public SubscriptionModel Subscription { get; set; }
    }
}
