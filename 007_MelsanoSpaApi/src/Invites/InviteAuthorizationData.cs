/*
 * Bundles the ordinary and root authorization data carried by an invite; CreateInviteRequest,
 * InviteData and InviteModel each hold one. Both types need parameterless constructors under the
 * new() constraints.
 */
using Melsano.Spa.Api.Authorization;

namespace Melsano.Spa.Api.Invites
{
    public class InviteAuthorizationData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> 
        where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
        where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    {
        public TAuthorizationData AuthorizationData { get; set; }
        public TRootAuthorizationData RootAuthorizationData { get; set; }
    }
}
