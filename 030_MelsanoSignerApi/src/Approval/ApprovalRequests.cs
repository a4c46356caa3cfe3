using System;
using System.Collections.Generic;
using Melsano.Signer.Api.DocumentMark;

namespace Melsano.Signer.Api.Approval
{
    /// <summary>
    /// An approval through a public (ticket) link, with the approver's initials where the flow
    /// asks for them (written from the site's document service).
    /// </summary>
    public class PublicApprovalRequest
    {
        public string Ticket { get; set; }
        public Guid? FlowActionId { get; set; }
        public List<DocumentMarkPositionModel> SignatureInitialsPositions { get; set; }
        public ImageUploadModel InitialsImage { get; set; }
        public Guid? UserId { get; set; }
    }

    /// <summary>
    /// Approves several documents at once, by the caller or by a batch ticket.
    /// </summary>
    public class BatchApprovalRequest
    {
        public List<Guid> DocumentIds { get; set; } = new List<Guid>();
        public bool DisableNotifications { get; set; }
        public string Ticket { get; set; }
    }

    /// <summary>
    /// Refuses several documents at once, with one reason.
    /// </summary>
    public class BatchRefusalRequest : BatchApprovalRequest
    {
        public string Reason { get; set; }
    }
}
