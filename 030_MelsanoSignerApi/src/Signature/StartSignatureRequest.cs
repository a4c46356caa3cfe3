/*
 * Starts a signature on a workflow step. It takes the certificate, positions, images and consent
 * fields from BaseStartSignatureRequest.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature
{
    /// <summary>
    /// FlowActionId here is required, unlike the optional one in PublicStartSignatureRequest.
    /// </summary>
    public class StartSignatureRequest : BaseStartSignatureRequest
    {
        /// <summary>
        /// Workflow step id.
        /// </summary>
        [Required]
        public Guid FlowActionId { get; set; }
    }
}
