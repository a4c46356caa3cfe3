/*
 * Lists Roles and InheritedRoles for one subscription, identified by its Guid. Unlike root access,
 * these entries use Roles, not RootRoles.
 */
using System;
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Authorization
{
    public class SubscriptionAccessModel
    {
        public Guid SubscriptionId { get; set; }
        public IEnumerable<Roles> Roles { get; set; }
        public IEnumerable<Roles> InheritedRoles { get; set; }
    }
}
