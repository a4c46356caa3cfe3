/*
 * Starts signing a terms-of-use version with the given certificate bytes; both fields are marked
 * required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.TermsOfUse
{
    public class TermsOfUseStartSignatureRequest
    {
        [Required]
        public int VersionId { get; set; }
        [Required]
        public byte[] Certificate { get; set; }
    }
}
