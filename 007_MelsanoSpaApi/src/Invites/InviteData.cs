/*
 * Wrapper around InviteAuthorizationData, which is marked required for data annotations
 * validation. It repeats the generic constraints of InviteAuthorizationData, because that type
 * needs them to be named here.
 */
using Melsano.Spa.Api.Authorization;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Spa.Api.Invites
{
    public class InviteData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
        where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
        where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    {
        [Required]
        public InviteAuthorizationData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> InviteAuthorizationData { get; set; }
    }
}
