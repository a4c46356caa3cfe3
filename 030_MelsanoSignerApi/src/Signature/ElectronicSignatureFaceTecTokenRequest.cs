/*
 * Adds a required flow action id to the inherited FaceTec session token request fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Melsano.FaceTec.Api.SessionToken;

namespace Melsano.Signer.Api.Signature
{
    public class ElectronicSignatureFaceTecTokenRequest : FaceTecSessionTokenRequest
    {
        [Required]
        public Guid FlowActionId { get; set; }
    }
}
