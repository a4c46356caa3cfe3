/*
 * Ticket requests for a signature image. One is keyed by certificate thumbprint, a subclass also
 * needs a flow action ticket, and a separate user variant needs only the flow action ticket.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.SignatureImage {
    public class SignatureImageTicketRequest {
        [Required]
        public string CertificateThumbprint { get; set; }
    }

    public class SignatureImageTicketFromFlowActionTicketRequest : SignatureImageTicketRequest {
        [Required]
        public string FlowActionTicket { get; set; }
    }

    public class UserSignatureImageTicketFromFlowActionTicketRequest {
        [Required]
        public string FlowActionTicket { get; set; }
    }
}
