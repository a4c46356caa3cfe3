/*
 * Holds root-level roles split into Roles and InheritedRoles, both of them nullable RootRoles
 * sequences.
 */
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Authorization
{
    public class RootSubscriptionAccessModel
    {
        public IEnumerable<RootRoles>? Roles { get; set; }
        public IEnumerable<RootRoles>? InheritedRoles { get; set; }
    }
}
