/*
 * Public Pix authentication request addressed by a required Ticket instead of a FlowActionId.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature {
    public class PublicElectronicSignaturePixAuthenticationRequest {
        [Required]
        public string Ticket { get; set; }
    }
}
