/*
 * An invite: its identifier, owning subscription, invited email address and the authorization data
 * it carries, typed by the same four generic parameters as the other invite types.
 */
using Melsano.Spa.Api.Authorization;
using System;

namespace Melsano.Spa.Api.Invites
{
    public class InviteModel<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
        where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
        where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    {
        public Guid Id { get; set; }
        public Guid SubscriptionId { get; set; }
        public string EmailAddress { get; set; }
        public InviteAuthorizationData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> InviteAuthorizationData { get; set; }
    }
}
