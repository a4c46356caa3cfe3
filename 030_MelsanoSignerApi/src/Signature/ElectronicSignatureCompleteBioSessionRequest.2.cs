/*
 * Request to complete a bio session, identified by AuthenticationId and CompleteTicket. Its
 * response returns Success together with the selfie bytes and their content type.
 */
using System;

namespace Melsano.Signer.Api.Signature {
    public class ElectronicSignatureCompleteBioSessionRequest {
        public Guid AuthenticationId { get; set; }
        public string CompleteTicket { get; set; }
    }

    public class ElectronicSignatureCompleteBioSessionResponse {
        public bool Success { get; set; }
        public byte[] SelfieImage { get; set; }
        public string SelfieContentType { get; set; }
    }
}
