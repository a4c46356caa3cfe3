using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature
{
    /// <summary>
    /// Options shared by the code-sending requests. RecipientType falls back to Sms when the caller
    /// omits it.
    /// </summary>
    public class BaseSendAuthenticationCodeRequest
    {
        /// <summary>
        /// If true, the code will be resent to the signer
        /// </summary>
        public bool Resend { get; set; }

        /// <summary>
        /// Authentication code recipient.
        /// </summary>
        public RecipientType RecipientType { get; set; } = RecipientType.Sms;
    }

    /// <summary>
    /// Authenticated variant, bound to a required workflow step.
    /// </summary>
    public class SendAuthenticationCodeRequest : BaseSendAuthenticationCodeRequest
    {
        /// <summary>
        /// Workflow step id.
        /// </summary>
        [Required]
        public Guid FlowActionId { get; set; }
    }
}
