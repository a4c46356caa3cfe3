/*
 * Holds a subscription id with role values and parent role names; the non-generic subclass fixes
 * the role type to Roles.
 */
using Melsano.Spa.Api.Agents;
using System;
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.Authorization
{
    public class SubscriptionAccessModel<TRoles>
    {
        public Guid SubscriptionId { get; set; }
        public IEnumerable<TRoles> Roles { get; set; }
        public IEnumerable<string> ParentRoles { get; set; }
    }

    public class SubscriptionAccessModel: SubscriptionAccessModel<Roles>
    {
    }
}
