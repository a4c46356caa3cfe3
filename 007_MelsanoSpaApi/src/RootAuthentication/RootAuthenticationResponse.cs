/*
 * Result of a root login: the outcome, a root token with its expiry time, and the root profile.
 * Its generic parameters pass straight to ProfileModel, so they repeat its constraints on the
 * subscription and access types.
 */
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Profile;
using Melsano.Spa.Api.Subscriptions;
using System;

namespace Melsano.Spa.Api.RootAuthentication {
    public class RootAuthenticationResponse<TSubscriptionModel, TSubscriptionAccessDetailedModel, TRoles, TRootRoles, TPermissions> 
        where TSubscriptionModel : EngineSubscriptionModel
        where TSubscriptionAccessDetailedModel : EngineSubscriptionAccessModel<TRoles>, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
    {
        public RootLoginResult Result { get; set; }
        public string RootToken { get; set; }
        public DateTimeOffset ExpiresOn { get; set; }
        public ProfileModel<TSubscriptionModel, TSubscriptionAccessDetailedModel, TRoles, TRootRoles, TPermissions> RootProfile { get; set; }
    }
}
