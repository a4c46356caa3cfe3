using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature
{
    /// <summary>
    /// Ticket-based variant for the public area. Here the workflow step is optional, while
    /// SendAuthenticationCodeRequest requires it.
    /// </summary>
    public class PublicSendAuthenticationCodeRequest : BaseSendAuthenticationCodeRequest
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
        /// Workflow step id.
        /// </summary>
        public Guid? FlowActionId { get; set; }
    }
}
