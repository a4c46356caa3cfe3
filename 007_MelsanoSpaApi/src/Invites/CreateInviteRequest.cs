/*
 * Request to create an invite, with a required email address and required authorization data that
 * has both ordinary and root parts. The generic parameters carry the same constraints as
 * ApplicationData, so the caller picks the role types.
 */
using Melsano.Spa.Api.Authorization;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Spa.Api.Invites 
{
    public class CreateInviteRequest<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
        where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
        where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    {
        [Required]
        public string EmailAddress { get; set; }

        [Required]
        public InviteAuthorizationData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> InviteAuthorizationData { get; set; }
    }
}
