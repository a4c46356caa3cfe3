/*
 * Requests to send an authentication code, addressed either by FlowActionId or by a public Ticket
 * and sharing channel and resend options. The response shows where the code went.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature {
    public class BaseSendAuthenticationCodeRequest {
        /// <summary>
        /// An unset RecipientType falls back to Sms, so callers only need to name other channels
        /// explicitly.
        /// </summary>
        public RecipientType RecipientType { get; set; } =  RecipientType.Sms;
        public bool Resend { get; set; }
    }

    public class SendAuthenticationCodeRequest : BaseSendAuthenticationCodeRequest {
        [Required]
        public Guid FlowActionId { get; set; }
    }

    public class PublicSendAuthenticationCodeRequest : BaseSendAuthenticationCodeRequest {
        [Required]
        public string Ticket { get; set; }
    }

    public class SendAuthenticationCodeResponse { 
        public string RecipientPhoneLastDigits { get; set; }
        public string Email { get; set; }
    }
}
