/*
 * Describes access to one subscription with the full SubscriptionModel embedded.
 * SubscriptionAccessModel carries the same two role lists but refers to the subscription only by
 * Guid.
 */
using Melsano.BStamper.Api.Subscriptions;
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Authorization
{
    public class SubscriptionAccessDetailedModel
    {
        public SubscriptionModel? Subscription { get; set; }
        public IEnumerable<Roles> Roles { get; set; }
        public IEnumerable<Roles> InheritedRoles { get; set; }
    }
}
