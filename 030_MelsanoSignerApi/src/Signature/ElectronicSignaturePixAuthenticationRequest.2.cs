/*
 * Pix authentication request naming a flow action by its required FlowActionId, and a response
 * carrying the QR code text.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature {
    public class ElectronicSignaturePixAuthenticationRequest {
        [Required]
        public Guid FlowActionId { get; set; }
    }

    public class ElectronicSignaturePixAuthenticationResponse {
        public string QrCodeText { get; set; }
    }
}
