/*
 * A profile: identifier, root admin roles, permissions on the root, detailed per-subscription
 * access entries and lock state. Each subscription entry must be an
 * EngineSubscriptionAccessModel<TRoles> that also implements ISubscriptionAccessDetailedModel over
 * TSubscriptionModel and has a parameterless constructor.
 */
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using System;
using System.Collections.Generic;

namespace Melsano.Spa.Api.Profile
{
    public class ProfileModel<TSubscriptionModel, TSubscriptionAccessDetailedModel, TRoles, TRootRoles, TPermissions>
        where TSubscriptionModel : EngineSubscriptionModel
        where TSubscriptionAccessDetailedModel : EngineSubscriptionAccessModel<TRoles>, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
    {
        public Guid Id { get; set; }
        public List<TRootRoles> AdminRoles { get; set; }
        public List<TPermissions> PermissionsOnRoot { get; set; }
        public List<TSubscriptionAccessDetailedModel> Subscriptions { get; set; }
        public bool IsLocked { get; set; }
    }
}
