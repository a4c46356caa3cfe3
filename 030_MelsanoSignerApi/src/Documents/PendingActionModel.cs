using System;
using System.Collections.Generic;

using Melsano.Signer.Api.FlowActions;

namespace Melsano.Signer.Api.Documents
{
    /// <summary>
    /// The action of a document that waits for the current user, if any.
    /// </summary>
    public class PendingActionModel
    {
        public Guid? FlowActionId { get; set; }
        public FlowActionType? Type { get; set; }
        public Guid? SignerId { get; set; }
        public Guid? SignRuleId { get; set; }
        public Guid? ApproverId { get; set; }
        public Guid? ApproverRuleId { get; set; }
    }
}
