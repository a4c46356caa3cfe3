/*
 * Start of a file signature: required file and certificate bytes, and an optional time-zone
 * offset.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature {
    public class StartFileSignatureRequest {
        [Required]
        public SignatureFileModel File { get; set; }
        [Required]
        public byte[] Certificate { get; set; }
        public int? UserTimeZoneOffset { get; set; }
    }
}
