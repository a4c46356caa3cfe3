/*
 * Evidence a client submits with a signature: geolocation, a selfie, and optional ids of earlier
 * IdScan and liveness authentications.
 */
using System;

namespace Melsano.Signer.Api.Signature {
    public class SignatureEvidencesFromClientModel {
        public GeolocationModel Geolocation { get; set; }
        public SelfieModel SelfieImage { get; set; }
        public Guid? IdScanAuthenticationId { get; set; }
        public Guid? LivenessAuthenticationId { get; set; }
    }
}
