/*
 * Describes a profile with its root AdminRoles as RootRoles and per-subscription access with each
 * SubscriptionModel embedded. AdminRoles is not declared nullable, while Subscriptions is.
 */
using Melsano.BStamper.Api.Authorization;
using System;
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Profile
{
    public class ProfileModel
    {
        public Guid Id { get; set; }
        public List<RootRoles> AdminRoles { get; set; }
        public List<SubscriptionAccessDetailedModel>? Subscriptions { get; set; }
    }
}
