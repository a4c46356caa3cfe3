/*
 * Result of creating an invite: the invite model, its claim code, whether the email was sent, and
 * a nullable failure reason. The generic constraints match those of InviteModel, which needs them
 * to compile.
 */
using Melsano.Spa.Api.Authorization;

namespace Melsano.Spa.Api.Invites
{
    public class CreateInviteResponse<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
        where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
        where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    {
        public InviteModel<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> Invite { get; set; }
        public string ClaimCode { get; set; }
        public bool EmailSent { get; set; }
        public InviteSendFailResons? SendFailReason { get; set; }
    }
}
