/*
 * Standalone request to sign a file with a required certificate id, an optional HsmPin and an
 * optional time-zone offset.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature {
    public class HsmFileSignatureRequest {

        [Required]
        public SignatureFileModel File { get; set; }
        [Required]
        public Guid CertificateId { get; set; }
        public string HsmPin { get; set; }
        public int? UserTimeZoneOffset { get; set; }
    }
}
