/*
 * Describes access to one subscription: its identifier, roles typed as TRoles, and parent roles
 * kept as plain strings.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Spa.Api.Authorization
{
    public class EngineSubscriptionAccessModel<TRoles>
    {
        public Guid SubscriptionId { get; set; }
        public IEnumerable<TRoles> Roles { get; set; }
        public IEnumerable<string> ParentRoles { get; set; }
    }
}
