/*
 * Data shapes for requesting an SMS authentication code and returning where it went. Both requests
 * carry a Resend flag; one targets a flow action by Guid, the other by ticket string, and the
 * response returns the recipient phone's last digits.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature
{
    public class BaseSendSmsAuthenticationCodeRequest
    {
        public bool Resend { get; set; }
    }

    public class SendSmsAuthenticationCodeRequest : BaseSendSmsAuthenticationCodeRequest
    {
        [Required]
        public Guid FlowActionId { get; set; }
    }

    public class PublicSendSmsAuthenticationCodeRequest : BaseSendSmsAuthenticationCodeRequest
    {
        [Required]
        public string Ticket { get; set; }
    }

    public class SendSmsAuthenticationCodeResponse
    {
        public string RecipientPhoneLastDigits { get; set; }
    }
}
