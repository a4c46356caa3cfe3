using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature
{
    /// <summary>
    /// Ticket-based variant. FlowActionId may be null, and UserId is needed only when several users
    /// share one ticket.
    /// </summary>
    public class PublicStartSignatureRequest : BaseStartSignatureRequest
    {
        /// <summary>
        /// User id. Required for setups using shared ticket with multiple users.
        /// </summary>
        public Guid? UserId { get; set; }

        /// <summary>
        /// The user authentication ticket
        /// </summary>
        [Required]
        public string Ticket { get; set; }

        /// <summary>
        /// Workflow step id
        /// </summary>
        public Guid? FlowActionId { get; set; }
    }
}
