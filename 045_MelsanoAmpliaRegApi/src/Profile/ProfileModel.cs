/*
 * User profile holding the id, admin RootRoles, and a per-subscription access list that embeds
 * each full SubscriptionModel instead of only its id.
 */
using System;
using System.Collections.Generic;
using Melsano.AmpliaReg.Api.Authorization;
using Melsano.AmpliaReg.Api.Subscriptions;

namespace Melsano.AmpliaReg.Api.Profile
{
    public class ProfileModel
    {
        public Guid Id { get; set; }

        public List<RootRoles> AdminRoles { get; set; }

        public List<SubscriptionAccessDetailedModel> Subscriptions { get; set; }
    }
}
