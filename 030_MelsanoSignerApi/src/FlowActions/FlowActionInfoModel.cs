using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.FlowActions
{
    /// <summary>
    /// A flow action on a public action page: the action model plus the names shown (written
    /// from the site's converter).
    /// </summary>
    public class FlowActionInfoModel : FlowActionModel
    {
        public string ParticipantName { get; set; }
        public List<SignRuleParticipantInfoModel> SignRuleParticipants { get; set; }
        public List<RuleParticipantInfoModel> RuleParticipants { get; set; }
    }

    public class SignRuleParticipantInfoModel
    {
        public string Name { get; set; }
        public bool HasSigned { get; set; }
    }

    public class RuleParticipantInfoModel
    {
        public string Name { get; set; }
        public bool HasCompleted { get; set; }
    }

    /// <summary>
    /// Who completed a flow action, and when (webhook payload).
    /// </summary>
    public class FlowActionUpdatedModel
    {
        public Guid FlowActionId { get; set; }
        public DateTimeOffset? Date { get; set; }
        public Guid UserId { get; set; }
        public string Identifier { get; set; }
        public string EmailAddress { get; set; }
        public string Name { get; set; }
    }
}
