/*
 * Attached document: raw content bytes and a content type, both required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.PendingSignatures
{
    public class PendingSignatureDocumentData
    {
        [Required]
        public byte[] Content { get; set; }
        [Required]
        public string ContentType { get; set; }
    }
}
