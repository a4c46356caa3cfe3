/*
 * Requests Pix authentication for the flow action given by its required id.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature
{
    public class ElectronicSignaturePixAuthenticationRequest
    {
        [Required]
        public Guid FlowActionId { get; set; }
    }
}
