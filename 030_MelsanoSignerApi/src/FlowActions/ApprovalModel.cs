using System;
using System.Collections.Generic;

using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.FlowActions
{
    /// <summary>
    /// An approval given on a flow action.
    /// </summary>
    public class ApprovalModel
    {
        public ApprovalModel()
        {
        }

        /// <summary>
        /// The action and participant of an updated flow action (a missing date stays the default).
        /// </summary>
        public ApprovalModel(FlowActionUpdatedModel updated)
        {
            FlowActionId = updated.FlowActionId;
            Date = updated.Date ?? default;
            User = new ParticipantUserModel { Id = updated.UserId, Name = updated.Name, Identifier = updated.Identifier, Email = updated.EmailAddress };
        }

        public Guid FlowActionId { get; set; }
        public ParticipantUserModel User { get; set; }
        public DateTimeOffset Date { get; set; }
    }
}
