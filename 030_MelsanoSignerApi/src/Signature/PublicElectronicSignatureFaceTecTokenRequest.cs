/*
 * Adds a required ticket string to the inherited FaceTec session token request.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.FaceTec.Api.SessionToken;

namespace Melsano.Signer.Api.Signature
{
    public class PublicElectronicSignatureFaceTecTokenRequest : FaceTecSessionTokenRequest
    {
        /// <summary>
        /// Data-annotation validation fails when this is null, empty or whitespace.
        /// </summary>
        [Required]
        public string Ticket { get; set; }
    }
}
