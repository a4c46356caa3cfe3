/*
 * Selfie evidence with an id, a ContentB64 string, a MIME type and an optional validation result.
 */
using System;

namespace Melsano.Signer.Api.Signature {
    public class SelfieModel {
        public Guid Id { get; set; }
        public string ContentB64 { get; set; }
        public string MimeType { get; set; }
        public DatavalidSelfieValidationResponse ValidationResponse { get; set; }
    }
}
