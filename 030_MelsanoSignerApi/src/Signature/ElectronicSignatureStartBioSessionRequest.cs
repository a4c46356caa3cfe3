/*
 * Starts a bio session for a flow action with a chosen SessionType. The response returns the
 * session URL and the AuthenticationId.
 */
using System;

namespace Melsano.Signer.Api.Signature {
    public class ElectronicSignatureStartBioSessionRequest {
        public Guid FlowActionId { get; set; }
        public string SessionType { get; set; }
    }

    public class ElectronicSignatureStartBioSessionResponse {
        public string SessionUrl { get; set; }
        public Guid AuthenticationId { get; set; }
    }
}
