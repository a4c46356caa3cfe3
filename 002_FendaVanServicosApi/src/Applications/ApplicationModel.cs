/*
 * Application as returned: its own id and subscription id, name, root roles, GrantAppId, and a
 * list of SubscriptionAccessModel entries that hold roles per subscription.
 */
using FendaVan.Servicos.Api.Authorization;
using System;
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.Applications
{
    public class ApplicationModel
    {
        public Guid Id { get; set; }
        public Guid SubscriptionId { get; set; }
        public string Name { get; set; }
        public IEnumerable<RootRoles> RootRoles { get; set; }
        public List<SubscriptionAccessModel> Subscriptions { get; set; }
        public string GrantAppId { get; set; }
    }
}
