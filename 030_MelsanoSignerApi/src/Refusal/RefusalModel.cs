using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Refusal
{
    /// <summary>
    /// Who refused a document, when and why.
    /// </summary>
    public class RefusalModel
    {
        public RefusalModel()
        {
        }

        /// <summary>
        /// The action and participant of an updated flow action (a missing date stays the default).
        /// </summary>
        public RefusalModel(FlowActions.FlowActionUpdatedModel updated)
        {
            FlowActionId = updated.FlowActionId;
            UserId = updated.UserId;
            Name = updated.Name;
            Identifier = updated.Identifier;
            EmailAddress = updated.EmailAddress;
            Date = updated.Date ?? default;
        }

        public Guid? FlowActionId { get; set; }
        public Guid? UserId { get; set; }
        public string Name { get; set; }
        public string Reason { get; set; }
        public DateTimeOffset Date { get; set; }
        public string Identifier { get; set; }
        public string EmailAddress { get; set; }
    }
}
