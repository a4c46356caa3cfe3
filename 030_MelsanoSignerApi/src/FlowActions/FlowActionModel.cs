using System;
using System.Collections.Generic;

using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.FlowActions
{
    /// <summary>
    /// An action of a document's flow as the API shows it.
    /// </summary>
    public class FlowActionModel
    {
        public Guid Id { get; set; }
        public FlowActionType Type { get; set; }
        public int Step { get; set; }
        public string RuleName { get; set; }
        public ParticipantUserModel User { get; set; }
        public DateTimeOffset? CreationDate { get; set; }
        public DateTimeOffset? PendingDate { get; set; }
        public DateTimeOffset? UpdateDate { get; set; }
        public bool CanSignElectronically { get; set; }
        public bool RequireBiometricConsent { get; set; }
        public bool RequireDatavalidAuthenticationToSignElectronically { get; set; }
        public bool DisableRefusal { get; set; }
        public ActionStatus Status { get; set; }
        public string Title { get; set; }
        public List<FlowActionRuleUserModel> SignRuleUsers { get; set; }
        public List<FlowActionRuleUserModel> RuleUsers { get; set; }
    }

    /// <summary>
    /// A member of a sign rule (SignatureDate once signed) or of an approver rule
    /// (CompleteActionDate once approved or refused).
    /// </summary>
    public class FlowActionRuleUserModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string SocialName { get; set; }
        public string Email { get; set; }
        public DateTimeOffset? SignatureDate { get; set; }
        public DateTimeOffset? CompleteActionDate { get; set; }
    }
}
