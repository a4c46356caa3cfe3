/*
 * Shapes an application: identity, owning subscription, name, root roles, per-subscription access
 * entries, a grant app identifier and a lock flag. TSubscriptionAccessModel must derive from
 * EngineSubscriptionAccessModel<TRoles>, so every entry in Subscriptions carries a subscription
 * id, typed roles and parent role names.
 */
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using System;
using System.Collections.Generic;

namespace Melsano.Spa.Api.Applications {
    public class ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles>
        where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>
    {
        public Guid Id { get; set; }
        public Guid SubscriptionId { get; set; }
        public string Name { get; set; }
        public IEnumerable<TRootRoles> RootRoles { get; set; }
        public List<TSubscriptionAccessModel> Subscriptions { get; set; }
        public string GrantAppId { get; set; }
        public bool IsLocked { get; set; }
    }
}
