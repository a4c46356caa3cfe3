/*
 * Defines the request and response for starting a biometric session, either for a batch with only
 * a session type or for a single flow action.
 */
using System;

namespace Melsano.Signer.Api.Signature
{
    public class BatchElectronicSignatureStartBioSessionRequest
    {
        public string SessionType { get; set; }
    }

    public class ElectronicSignatureStartBioSessionRequest
    {
        public Guid FlowActionId { get; set; }
        public string SessionType { get; set; }
    }

    public class ElectronicSignatureStartBioSessionResponse
    {
        public string SessionUrl { get; set; }
        /// <summary>
        /// Has the same name and type as the AuthenticationId field in
        /// ElectronicSignatureCompleteBioSessionRequest.
        /// </summary>
        public Guid AuthenticationId { get; set; }
        public string BioSessionToken { get; set; }
        public string BioSessionPurpose { get; set; }
        public string BioSessionDeviceRestrictionType { get; set; }
    }
}
