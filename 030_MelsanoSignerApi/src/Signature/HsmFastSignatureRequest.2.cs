/*
 * Fast signature request adding a required CertificateId and an optional HsmPin, plus a response
 * identical to CompleteFastSignatureResponse.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature {
    public class HsmFastSignatureRequest : RemoteFastSignatureRequest {
        [Required]
        public Guid CertificateId { get; set; }
        public string HsmPin { get; set; }
        public string Title { get; set; }
    }

    public class HsmFastSignatureResponse : CompleteFastSignatureResponse {
    }
}
