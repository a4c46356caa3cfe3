using System;
using System.Collections.Generic;

using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.FlowActions
{
    /// <summary>
    /// A signature given on a flow action.
    /// </summary>
    public class SignatureModel
    {
        public SignatureModel()
        {
        }

        /// <summary>
        /// The action and participant of an updated flow action (a missing date stays the default).
        /// </summary>
        public SignatureModel(FlowActionUpdatedModel updated)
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
